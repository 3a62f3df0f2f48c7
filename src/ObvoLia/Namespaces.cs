// Namespaces that files of the build name in a using directive but that hold nothing these files use.
namespace TaxonomyCodeNamespace { internal static class NamespaceMarker { } }
namespace TFMTypeLibrary.Models { internal static class NamespaceMarker { } }
namespace ObvoLia.Source.Properties { internal static class NamespaceMarker { } }
namespace ObvoLia.Reports { internal static class NamespaceMarker { } }
namespace ObvoLia.Classifications { internal static class NamespaceMarker { } }
namespace ObvoLia.Parameters { internal static class NamespaceMarker { } }
namespace OBVANEXShared { internal static class NamespaceMarker { } }
namespace JaldaZa.ArcPackage { internal static class NamespaceMarker { } }
namespace JaldaZa.Revit.GUI.ModalForms { internal static class NamespaceMarker { } }
namespace CommonUtils.Ui { internal static class NamespaceMarker { } }
namespace CommonUtils.Util { internal static class NamespaceMarker { } }
namespace Revit.SDK.Samples.AliasManagement.CS { internal static class NamespaceMarker { } }
