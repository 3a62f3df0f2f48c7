/*
 * Declares two internal enums that name kinds of classification change and system or component
 * pairings.
 */
using Autodesk.Revit.DB.Plumbing;

namespace ObvoLia
{
    enum ClassificationChangeType
    {
        /// <summary>
        /// None is zero, so it is the default value of this enum.
        /// </summary>
        None,
        FamilyName,
        TypeName,
        TypeParameter
    }

    enum ContextNameSetup
    {
        System_Component,
        System_System,
        Component_System,
        Component_Component
    }

}
