/*
 * Writes a caller-supplied list of parameter definitions into a Revit shared-parameter file, and
 * builds two tables that map strings to GUIDs. CreateSharedParameters points the application-wide
 * SharedParametersFilename at the target path, empties that file and opens it. It then passes the
 * resulting DefinitionFile to AddDefinitions, which finds or creates one group and creates a
 * definition for each entry. The original filename is put back afterwards, and it must be set
 * before the file is opened, because opening reads whichever file that property names. OTB_GUIDs
 * and AdditionalGuids each return a newly built dictionary whose keys and GUID texts all come from
 * StringLookup.crr.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using System.Windows;

using Group = Autodesk.Revit.DB.DefinitionGroup;

namespace ObvoLia
{
    /// <summary>
    /// 参数工厂类
    /// </summary>
    public class ParameterFactory
    {
        /// <summary>
        /// 参数类
        /// </summary>
        internal class ParameterDefinition
        {
            /// <summary>
            /// Name given to the definition in the shared-parameter file; AddDefinitions passes it,
            /// together with SpecType, as a constructor argument of
            /// ExternalDefinitionCreationOptions.
            /// </summary>
            public string ParameterName { get; set; }
            /// <summary>
            /// Copied into the Description of the creation options, so this text is stored with the
            /// definition in the file.
            /// </summary>
            public string Description { get; set; }
            /// <summary>
            /// Data type of the parameter as a ForgeTypeId, passed as the second constructor
            /// argument of ExternalDefinitionCreationOptions; it decides which kind of value the
            /// parameter can hold.
            /// </summary>
            public ForgeTypeId SpecType { get; set; }
            /// <summary>
            /// Assigned to the GUID option, so the definition is written with this exact identifier
            /// and not with one Revit generates; reusing the same GUID across runs lets Revit
            /// recognise definitions from different files as the same shared parameter.
            /// </summary>
            public Guid ParameterGuid { get; set; }
        }

        /// <summary>
        /// 格式
        /// </summary>
        private int CodePage { get; set; } = 1252;
        /// <summary>
        /// Set once per instance, during construction, to the string StringLookup.crr returns for
        /// its argument, so creating a ParameterFactory already runs that lookup.
        /// </summary>
        private string label = StringLookup.crr(224697);
        /// <summary>
        /// Writes every entry of definitions into the shared-parameter file at path. Any earlier content of
        /// that file is discarded. The method returns true whenever it gets to the end, and errors
        /// reach the caller as exceptions.
        /// </summary>
        private bool CreateSharedParameters(Autodesk.Revit.ApplicationServices.Application app, List<ParameterFactory.ParameterDefinition> definitions, string path)
        {
            // SharedParametersFilename is a setting of the whole application, not of this call, so
            // its current value is kept here; the finally block writes it back whatever happens
            // after this point.
            string previousPath = app.SharedParametersFilename;
            // Must happen before OpenSharedParameterFile, which opens the file this property
            // names; without it the definitions would be written into whatever file the user had
            // configured.
            app.SharedParametersFilename = path;
            try
            {
                // Opening with append set to false also creates the file when it does not exist
                // yet, so a new path works as well as an existing one. For example, a file that
                // already held two groups ends up holding only the group AddDefinitions creates. A
                // missing directory makes this constructor throw before Revit is asked to open
                // anything.
                StreamWriter streamWriter = new StreamWriter(path, false);
                // Closed at once, so this method holds no handle on the file while Revit opens it
                // and writes to it in the next step.
                streamWriter.Close();
                // OpenSharedParameterFile reads the emptied target file and returns its
                // DefinitionFile, which goes straight to AddDefinitions; an exception from either
                // call skips the return below and reaches the caller once the finally block has
                // restored the path.
                this.AddDefinitions(app.OpenSharedParameterFile(), definitions);
            }
            finally
            {
                // The previous path is restored only after every definition has been created in the
                // target file, or when the write fails. Restoring it earlier would switch later writes
                // back to the user's file.
                app.SharedParametersFilename = previousPath;
            }
            return true;
        }
        /// <summary>
        /// Adds one external definition per entry of definitions to the group whose name comes from the
        /// lookup, in list order. Duplicates in definitions are passed to Revit unchanged.
        /// </summary>
        private void AddDefinitions(DefinitionFile definitionFile, List<ParameterFactory.ParameterDefinition> definitions)
        {
            // Collects each result of Create in the same order as definitions; because the as cast
            // yields null instead of throwing when a result is not an ExternalDefinition, items in
            // this list can be null.
            List<ExternalDefinition> created = new List<ExternalDefinition>();
            // The group name comes from the lookup, and the indexer gives null when the file has
            // no group of that name. Reached through CreateSharedParameters, the file has just
            // been emptied, so on that path the group is always created below.
            DefinitionGroup group = definitionFile.Groups[StringLookup.crr(25402)];
            if (group == null)
            {
                // Created with the same lookup value used for the search above, so a later call on
                // the same file finds this group and does not add a second one with the same name.
                group = definitionFile.Groups.Create(StringLookup.crr(25402));
            }
            // One Create call per list entry, in list order: a list of three definitions gives
            // three calls and three items in created, while an empty list leaves the group in
            // place with no definitions in it.
            foreach (ParameterFactory.ParameterDefinition definition in definitions)
            {
                // Name and SpecType go to the constructor, and GUID and Description go through the
                // initializer; both are set before Create runs, so every definition is written
                // with the caller's GUID and description.
                ExternalDefinitionCreationOptions options = new ExternalDefinitionCreationOptions(definition.ParameterName, definition.SpecType)
                {
                    GUID = definition.ParameterGuid,
                    Description = definition.Description
                };
                // Create writes into the group of the open file at once; if it throws for one
                // entry, the loop stops there and the entries before it stay in the file.
                created.Add(group.Definitions.Create(options) as ExternalDefinition);
            }
        }
        /// <summary>
        /// Builds a new dictionary on every call. On each line, StringLookup.crr supplies both the
        /// key and the text of a GUID; that text is parsed by the Guid constructor, and the pair is
        /// then added. The entries are written out one by one, with no loop or data file behind
        /// them, so changing a pair means editing its line here.
        /// </summary>
        public Dictionary<string, Guid> OTB_GUIDs()
        {
            // The default comparer for string keys is ordinal and case-sensitive, so a lookup must
            // match the exact text, and two keys that differ only in letter case are stored as
            // separate entries.
            Dictionary<string, Guid> dictionary = new System.Collections.Generic.Dictionary<string, System.Guid>();
            // Arguments are evaluated left to right: first the key is looked up, then the GUID
            // text is looked up and parsed. If that text is not in a form Guid accepts,
            // FormatException leaves the method, and the caller gets no dictionary at all rather
            // than a partial one.
            dictionary.Add(StringLookup.crr(175366), new Guid(StringLookup.crr(175388)));
            // Add is used, not the indexer, so if two lines produce the same key string the method
            // throws ArgumentException instead of quietly keeping the later GUID.
            dictionary.Add(StringLookup.crr(175411), new Guid(StringLookup.crr(176847)));
            dictionary.Add(StringLookup.crr(176866), new Guid(StringLookup.crr(176885)));
            dictionary.Add(StringLookup.crr(176808), new Guid(StringLookup.crr(176827)));
            dictionary.Add(StringLookup.crr(176734), new Guid(StringLookup.crr(176739)));
            dictionary.Add(StringLookup.crr(176646), new Guid(StringLookup.crr(176658)));
            dictionary.Add(StringLookup.crr(177097), new Guid(StringLookup.crr(177108)));
            dictionary.Add(StringLookup.crr(177035), new Guid(StringLookup.crr(177026)));
            dictionary.Add(StringLookup.crr(177081), new Guid(StringLookup.crr(177074)));
            dictionary.Add(StringLookup.crr(177001), new Guid(StringLookup.crr(176997)));
            dictionary.Add(StringLookup.crr(176920), new Guid(StringLookup.crr(176919)));
            dictionary.Add(StringLookup.crr(176330), new Guid(StringLookup.crr(176325)));
            dictionary.Add(StringLookup.crr(176376), new Guid(StringLookup.crr(176266)));
            dictionary.Add(StringLookup.crr(176289), new Guid(StringLookup.crr(176305)));
            dictionary.Add(StringLookup.crr(176212), new Guid(StringLookup.crr(176249)));
            dictionary.Add(StringLookup.crr(176156), new Guid(StringLookup.crr(176172)));
            dictionary.Add(StringLookup.crr(176579), new Guid(StringLookup.crr(176596)));
            dictionary.Add(StringLookup.crr(176523), new Guid(StringLookup.crr(176542)));
            dictionary.Add(StringLookup.crr(176565), new Guid(StringLookup.crr(176460)));
            dictionary.Add(StringLookup.crr(176483), new Guid(StringLookup.crr(176497)));
            dictionary.Add(StringLookup.crr(176404), new Guid(StringLookup.crr(176429)));
            dictionary.Add(StringLookup.crr(177856), new Guid(StringLookup.crr(177892)));
            dictionary.Add(StringLookup.crr(177819), new Guid(StringLookup.crr(177813)));
            dictionary.Add(StringLookup.crr(177736), new Guid(StringLookup.crr(177743)));
            dictionary.Add(StringLookup.crr(177762), new Guid(StringLookup.crr(177784)));
            dictionary.Add(StringLookup.crr(177695), new Guid(StringLookup.crr(177704)));
            dictionary.Add(StringLookup.crr(25941), new Guid(StringLookup.crr(178127)));
            dictionary.Add(StringLookup.crr(25656), new Guid(StringLookup.crr(178146)));
            dictionary.Add(StringLookup.crr(178073), new Guid(StringLookup.crr(178066)));
            dictionary.Add(StringLookup.crr(177993), new Guid(StringLookup.crr(177991)));
            dictionary.Add(StringLookup.crr(178042), new Guid(StringLookup.crr(178038)));
            dictionary.Add(StringLookup.crr(177965), new Guid(StringLookup.crr(177980)));
            dictionary.Add(StringLookup.crr(177363), new Guid(StringLookup.crr(177383)));
            dictionary.Add(StringLookup.crr(177306), new Guid(StringLookup.crr(177337)));
            dictionary.Add(StringLookup.crr(177244), new Guid(StringLookup.crr(177258)));
            dictionary.Add(StringLookup.crr(177153), new Guid(StringLookup.crr(177168)));
            dictionary.Add(StringLookup.crr(177207), new Guid(StringLookup.crr(177607)));
            dictionary.Add(StringLookup.crr(177658), new Guid(StringLookup.crr(177551)));
            dictionary.Add(StringLookup.crr(177570), new Guid(StringLookup.crr(177585)));
            dictionary.Add(StringLookup.crr(177492), new Guid(StringLookup.crr(177506)));
            dictionary.Add(StringLookup.crr(177433), new Guid(StringLookup.crr(177429)));
            dictionary.Add(StringLookup.crr(178888), new Guid(StringLookup.crr(178907)));
            dictionary.Add(StringLookup.crr(178942), new Guid(StringLookup.crr(178831)));
            dictionary.Add(StringLookup.crr(178850), new Guid(StringLookup.crr(178764)));
            dictionary.Add(StringLookup.crr(178787), new Guid(StringLookup.crr(178804)));
            dictionary.Add(StringLookup.crr(178731), new Guid(StringLookup.crr(178750)));
            dictionary.Add(StringLookup.crr(179157), new Guid(StringLookup.crr(179187)));
            dictionary.Add(StringLookup.crr(179094), new Guid(StringLookup.crr(179127)));
            dictionary.Add(StringLookup.crr(179050), new Guid(StringLookup.crr(179067)));
            dictionary.Add(StringLookup.crr(178974), new Guid(StringLookup.crr(178979)));
            dictionary.Add(StringLookup.crr(178374), new Guid(StringLookup.crr(178390)));
            dictionary.Add(StringLookup.crr(178317), new Guid(StringLookup.crr(178320)));
            dictionary.Add(StringLookup.crr(178359), new Guid(StringLookup.crr(178243)));
            dictionary.Add(StringLookup.crr(178278), new Guid(StringLookup.crr(178295)));
            dictionary.Add(StringLookup.crr(178218), new Guid(StringLookup.crr(178211)));
            dictionary.Add(StringLookup.crr(178630), new Guid(StringLookup.crr(178669)));
            dictionary.Add(StringLookup.crr(178560), new Guid(StringLookup.crr(178577)));
            dictionary.Add(StringLookup.crr(178612), new Guid(StringLookup.crr(178499)));
            dictionary.Add(StringLookup.crr(178534), new Guid(StringLookup.crr(178442)));
            dictionary.Add(StringLookup.crr(178465), new Guid(StringLookup.crr(178482)));
            dictionary.Add(StringLookup.crr(179945), new Guid(StringLookup.crr(179936)));
            dictionary.Add(StringLookup.crr(179847), new Guid(StringLookup.crr(179859)));
            dictionary.Add(StringLookup.crr(179894), new Guid(StringLookup.crr(179776)));
            dictionary.Add(StringLookup.crr(179815), new Guid(StringLookup.crr(179825)));
            dictionary.Add(StringLookup.crr(179732), new Guid(StringLookup.crr(179749)));
            dictionary.Add(StringLookup.crr(180184), new Guid(StringLookup.crr(180194)));
            dictionary.Add(StringLookup.crr(180121), new Guid(StringLookup.crr(180116)));
            dictionary.Add(StringLookup.crr(180043), new Guid(StringLookup.crr(180056)));
            dictionary.Add(StringLookup.crr(180095), new Guid(StringLookup.crr(179978)));
            dictionary.Add(StringLookup.crr(180001), new Guid(StringLookup.crr(180030)));
            dictionary.Add(StringLookup.crr(179413), new Guid(StringLookup.crr(179440)));
            dictionary.Add(StringLookup.crr(179351), new Guid(StringLookup.crr(179365)));
            dictionary.Add(StringLookup.crr(179288), new Guid(StringLookup.crr(179309)));
            dictionary.Add(StringLookup.crr(179200), new Guid(StringLookup.crr(179222)));
            dictionary.Add(StringLookup.crr(179661), new Guid(StringLookup.crr(179654)));
            dictionary.Add(StringLookup.crr(179709), new Guid(StringLookup.crr(179701)));
            dictionary.Add(StringLookup.crr(179624), new Guid(StringLookup.crr(179632)));
            dictionary.Add(StringLookup.crr(179543), new Guid(StringLookup.crr(179556)));
            dictionary.Add(StringLookup.crr(179483), new Guid(StringLookup.crr(179501)));
            dictionary.Add(StringLookup.crr(164544), new Guid(StringLookup.crr(164568)));
            dictionary.Add(StringLookup.crr(164607), new Guid(StringLookup.crr(164491)));
            dictionary.Add(StringLookup.crr(164526), new Guid(StringLookup.crr(164536)));
            dictionary.Add(StringLookup.crr(164447), new Guid(StringLookup.crr(164473)));
            dictionary.Add(StringLookup.crr(164380), new Guid(StringLookup.crr(164408)));
            dictionary.Add(StringLookup.crr(164831), new Guid(StringLookup.crr(164843)));
            dictionary.Add(StringLookup.crr(164750), new Guid(StringLookup.crr(164760)));
            dictionary.Add(StringLookup.crr(164799), new Guid(StringLookup.crr(164789)));
            dictionary.Add(StringLookup.crr(164712), new Guid(StringLookup.crr(164708)));
            dictionary.Add(StringLookup.crr(164635), new Guid(StringLookup.crr(164626)));
            dictionary.Add(StringLookup.crr(164041), new Guid(StringLookup.crr(164057)));
            dictionary.Add(StringLookup.crr(164092), new Guid(StringLookup.crr(163979)));
            dictionary.Add(StringLookup.crr(164014), new Guid(StringLookup.crr(163913)));
            dictionary.Add(StringLookup.crr(163948), new Guid(StringLookup.crr(163956)));
            dictionary.Add(StringLookup.crr(163883), new Guid(StringLookup.crr(163901)));
            dictionary.Add(StringLookup.crr(164304), new Guid(StringLookup.crr(164339)));
            dictionary.Add(StringLookup.crr(164246), new Guid(StringLookup.crr(164260)));
            dictionary.Add(StringLookup.crr(164187), new Guid(StringLookup.crr(164200)));
            dictionary.Add(StringLookup.crr(164111), new Guid(StringLookup.crr(164120)));
            dictionary.Add(StringLookup.crr(164159), new Guid(StringLookup.crr(165578)));
            dictionary.Add(StringLookup.crr(165601), new Guid(StringLookup.crr(165630)));
            dictionary.Add(StringLookup.crr(165525), new Guid(StringLookup.crr(165546)));
            dictionary.Add(StringLookup.crr(165441), new Guid(StringLookup.crr(165464)));
            dictionary.Add(StringLookup.crr(165503), new Guid(StringLookup.crr(165390)));
            dictionary.Add(StringLookup.crr(165413), new Guid(StringLookup.crr(165427)));
            dictionary.Add(StringLookup.crr(165846), new Guid(StringLookup.crr(165880)));
            dictionary.Add(StringLookup.crr(165791), new Guid(StringLookup.crr(165782)));
            dictionary.Add(StringLookup.crr(165709), new Guid(StringLookup.crr(165725)));
            dictionary.Add(StringLookup.crr(165744), new Guid(StringLookup.crr(165635)));
            dictionary.Add(StringLookup.crr(165670), new Guid(StringLookup.crr(165066)));
            dictionary.Add(StringLookup.crr(165089), new Guid(StringLookup.crr(165109)));
            dictionary.Add(StringLookup.crr(165032), new Guid(StringLookup.crr(165052)));
            dictionary.Add(StringLookup.crr(164947), new Guid(StringLookup.crr(164967)));
            dictionary.Add(StringLookup.crr(164890), new Guid(StringLookup.crr(164910)));
            dictionary.Add(StringLookup.crr(165317), new Guid(StringLookup.crr(165353)));
            dictionary.Add(StringLookup.crr(165260), new Guid(StringLookup.crr(165264)));
            dictionary.Add(StringLookup.crr(165303), new Guid(StringLookup.crr(165211)));
            dictionary.Add(StringLookup.crr(165246), new Guid(StringLookup.crr(165122)));
            dictionary.Add(StringLookup.crr(165177), new Guid(StringLookup.crr(166605)));
            dictionary.Add(StringLookup.crr(166624), new Guid(StringLookup.crr(166644)));
            dictionary.Add(StringLookup.crr(166571), new Guid(StringLookup.crr(166591)));
            dictionary.Add(StringLookup.crr(166482), new Guid(StringLookup.crr(166520)));
            dictionary.Add(StringLookup.crr(166431), new Guid(StringLookup.crr(166437)));
            dictionary.Add(StringLookup.crr(166872), new Guid(StringLookup.crr(166881)));
            dictionary.Add(StringLookup.crr(166788), new Guid(StringLookup.crr(166829)));
            dictionary.Add(StringLookup.crr(166720), new Guid(StringLookup.crr(166750)));
            dictionary.Add(StringLookup.crr(166773), new Guid(StringLookup.crr(166659)));
            dictionary.Add(StringLookup.crr(166694), new Guid(StringLookup.crr(166088)));
            dictionary.Add(StringLookup.crr(166127), new Guid(StringLookup.crr(166143)));
            dictionary.Add(StringLookup.crr(166034), new Guid(StringLookup.crr(166075)));
            dictionary.Add(StringLookup.crr(165982), new Guid(StringLookup.crr(165991)));
            dictionary.Add(StringLookup.crr(165914), new Guid(StringLookup.crr(165923)));
            dictionary.Add(StringLookup.crr(166342), new Guid(StringLookup.crr(166383)));
            dictionary.Add(StringLookup.crr(166274), new Guid(StringLookup.crr(166315)));
            dictionary.Add(StringLookup.crr(166222), new Guid(StringLookup.crr(166231)));
            dictionary.Add(StringLookup.crr(166154), new Guid(StringLookup.crr(166175)));
            dictionary.Add(StringLookup.crr(166194), new Guid(StringLookup.crr(167644)));
            dictionary.Add(StringLookup.crr(167667), new Guid(StringLookup.crr(167581)));
            dictionary.Add(StringLookup.crr(167600), new Guid(StringLookup.crr(167514)));
            dictionary.Add(StringLookup.crr(167537), new Guid(StringLookup.crr(167451)));
            dictionary.Add(StringLookup.crr(167486), new Guid(StringLookup.crr(167896)));
            dictionary.Add(StringLookup.crr(167935), new Guid(StringLookup.crr(167833)));
            dictionary.Add(StringLookup.crr(167868), new Guid(StringLookup.crr(167745)));
            dictionary.Add(StringLookup.crr(167780), new Guid(StringLookup.crr(167694)));
            // Pairs are added in the order written, but Dictionary does not promise any
            // enumeration order, so a caller that needs a fixed order must sort the entries
            // itself.
            dictionary.Add(StringLookup.crr(167717), new Guid(StringLookup.crr(167119)));
            dictionary.Add(StringLookup.crr(167138), new Guid(StringLookup.crr(167052)));
            dictionary.Add(StringLookup.crr(167075), new Guid(StringLookup.crr(166989)));
            dictionary.Add(StringLookup.crr(167008), new Guid(StringLookup.crr(166922)));
            dictionary.Add(StringLookup.crr(166945), new Guid(StringLookup.crr(167371)));
            dictionary.Add(StringLookup.crr(167406), new Guid(StringLookup.crr(167304)));
            dictionary.Add(StringLookup.crr(167343), new Guid(StringLookup.crr(167351)));
            dictionary.Add(StringLookup.crr(167274), new Guid(StringLookup.crr(167288)));
            dictionary.Add(StringLookup.crr(167199), new Guid(StringLookup.crr(167209)));
            dictionary.Add(StringLookup.crr(168652), new Guid(StringLookup.crr(168647)));
            dictionary.Add(StringLookup.crr(168698), new Guid(StringLookup.crr(168584)));
            dictionary.Add(StringLookup.crr(168623), new Guid(StringLookup.crr(168634)));
            dictionary.Add(StringLookup.crr(168529), new Guid(StringLookup.crr(168556)));
            dictionary.Add(StringLookup.crr(168451), new Guid(StringLookup.crr(168469)));
            dictionary.Add(StringLookup.crr(168904), new Guid(StringLookup.crr(168898)));
            dictionary.Add(StringLookup.crr(168953), new Guid(StringLookup.crr(168950)));
            dictionary.Add(StringLookup.crr(168877), new Guid(StringLookup.crr(168870)));
            dictionary.Add(StringLookup.crr(168797), new Guid(StringLookup.crr(168789)));
            dictionary.Add(StringLookup.crr(168712), new Guid(StringLookup.crr(168734)));
            dictionary.Add(StringLookup.crr(168757), new Guid(StringLookup.crr(168140)));
            dictionary.Add(StringLookup.crr(168163), new Guid(StringLookup.crr(168190)));
            dictionary.Add(StringLookup.crr(168085), new Guid(StringLookup.crr(168110)));
            dictionary.Add(StringLookup.crr(168005), new Guid(StringLookup.crr(168019)));
            dictionary.Add(StringLookup.crr(168054), new Guid(StringLookup.crr(167938)));
            dictionary.Add(StringLookup.crr(167993), new Guid(StringLookup.crr(167989)));
            dictionary.Add(StringLookup.crr(168424), new Guid(StringLookup.crr(168419)));
            dictionary.Add(StringLookup.crr(168326), new Guid(StringLookup.crr(168343)));
            dictionary.Add(StringLookup.crr(168266), new Guid(StringLookup.crr(168284)));
            dictionary.Add(StringLookup.crr(168307), new Guid(StringLookup.crr(168217)));
            dictionary.Add(StringLookup.crr(168252), new Guid(StringLookup.crr(169674)));
            dictionary.Add(StringLookup.crr(169697), new Guid(StringLookup.crr(169717)));
            dictionary.Add(StringLookup.crr(169640), new Guid(StringLookup.crr(169659)));
            dictionary.Add(StringLookup.crr(169566), new Guid(StringLookup.crr(169579)));
            dictionary.Add(StringLookup.crr(175578), new Guid(StringLookup.crr(169486)));
            dictionary.Add(StringLookup.crr(169509), new Guid(StringLookup.crr(169523)));
            dictionary.Add(StringLookup.crr(169942), new Guid(StringLookup.crr(169957)));
            dictionary.Add(StringLookup.crr(169880), new Guid(StringLookup.crr(169896)));
            dictionary.Add(StringLookup.crr(169807), new Guid(StringLookup.crr(169821)));
            dictionary.Add(StringLookup.crr(169840), new Guid(StringLookup.crr(169729)));
            dictionary.Add(StringLookup.crr(169764), new Guid(StringLookup.crr(169161)));
            dictionary.Add(StringLookup.crr(169196), new Guid(StringLookup.crr(169214)));
            dictionary.Add(StringLookup.crr(169109), new Guid(StringLookup.crr(169124)));
            dictionary.Add(StringLookup.crr(169051), new Guid(StringLookup.crr(169064)));
            dictionary.Add(StringLookup.crr(168975), new Guid(StringLookup.crr(168990)));
            dictionary.Add(StringLookup.crr(169013), new Guid(StringLookup.crr(169412)));
            dictionary.Add(StringLookup.crr(169467), new Guid(StringLookup.crr(169357)));
            dictionary.Add(StringLookup.crr(169376), new Guid(StringLookup.crr(169397)));
            dictionary.Add(StringLookup.crr(169320), new Guid(StringLookup.crr(169316)));
            dictionary.Add(StringLookup.crr(169243), new Guid(StringLookup.crr(169259)));
            dictionary.Add(StringLookup.crr(170702), new Guid(StringLookup.crr(170706)));
            dictionary.Add(StringLookup.crr(170633), new Guid(StringLookup.crr(170653)));
            dictionary.Add(StringLookup.crr(170672), new Guid(StringLookup.crr(170560)));
            dictionary.Add(StringLookup.crr(170599), new Guid(StringLookup.crr(170615)));
            dictionary.Add(StringLookup.crr(170538), new Guid(StringLookup.crr(170559)));
            dictionary.Add(StringLookup.crr(170962), new Guid(StringLookup.crr(171001)));
            dictionary.Add(StringLookup.crr(170908), new Guid(StringLookup.crr(170915)));
            dictionary.Add(StringLookup.crr(170822), new Guid(StringLookup.crr(170860)));
            dictionary.Add(StringLookup.crr(170755), new Guid(StringLookup.crr(170769)));
            dictionary.Add(StringLookup.crr(170804), new Guid(StringLookup.crr(170178)));
            dictionary.Add(StringLookup.crr(170233), new Guid(StringLookup.crr(170230)));
            dictionary.Add(StringLookup.crr(170157), new Guid(StringLookup.crr(170165)));
            dictionary.Add(StringLookup.crr(170088), new Guid(StringLookup.crr(170105)));
            dictionary.Add(StringLookup.crr(170012), new Guid(StringLookup.crr(170020)));
            dictionary.Add(StringLookup.crr(170459), new Guid(StringLookup.crr(170464)));
            dictionary.Add(StringLookup.crr(170375), new Guid(StringLookup.crr(170408)));
            dictionary.Add(StringLookup.crr(170319), new Guid(StringLookup.crr(170335)));
            dictionary.Add(StringLookup.crr(170354), new Guid(StringLookup.crr(170265)));
            dictionary.Add(StringLookup.crr(170300), new Guid(StringLookup.crr(171712)));
            dictionary.Add(StringLookup.crr(171751), new Guid(StringLookup.crr(171659)));
            dictionary.Add(StringLookup.crr(171694), new Guid(StringLookup.crr(171592)));
            dictionary.Add(StringLookup.crr(171631), new Guid(StringLookup.crr(171529)));
            dictionary.Add(StringLookup.crr(171564), new Guid(StringLookup.crr(171574)));
            dictionary.Add(StringLookup.crr(172013), new Guid(StringLookup.crr(172023)));
            dictionary.Add(StringLookup.crr(171946), new Guid(StringLookup.crr(171960)));
            dictionary.Add(StringLookup.crr(171871), new Guid(StringLookup.crr(171875)));
            dictionary.Add(StringLookup.crr(171782), new Guid(StringLookup.crr(171818)));
            dictionary.Add(StringLookup.crr(171201), new Guid(StringLookup.crr(171221)));
            dictionary.Add(StringLookup.crr(171144), new Guid(StringLookup.crr(171165)));
            dictionary.Add(StringLookup.crr(171184), new Guid(StringLookup.crr(171097)));
            dictionary.Add(StringLookup.crr(171132), new Guid(StringLookup.crr(171014)));
            dictionary.Add(StringLookup.crr(171069), new Guid(StringLookup.crr(171469)));
            dictionary.Add(StringLookup.crr(171488), new Guid(StringLookup.crr(171401)));
            dictionary.Add(StringLookup.crr(171436), new Guid(StringLookup.crr(171450)));
            dictionary.Add(StringLookup.crr(171345), new Guid(StringLookup.crr(171374)));
            dictionary.Add(StringLookup.crr(171269), new Guid(StringLookup.crr(171281)));
            dictionary.Add(StringLookup.crr(171316), new Guid(StringLookup.crr(221888)));
            dictionary.Add(StringLookup.crr(221927), new Guid(StringLookup.crr(221938)));
            dictionary.Add(StringLookup.crr(221865), new Guid(StringLookup.crr(221883)));
            dictionary.Add(StringLookup.crr(221790), new Guid(StringLookup.crr(221794)));
            dictionary.Add(StringLookup.crr(221721), new Guid(StringLookup.crr(221742)));
            dictionary.Add(StringLookup.crr(222149), new Guid(StringLookup.crr(222162)));
            dictionary.Add(StringLookup.crr(222089), new Guid(StringLookup.crr(222087)));
            dictionary.Add(StringLookup.crr(222138), new Guid(StringLookup.crr(222027)));
            dictionary.Add(StringLookup.crr(222062), new Guid(StringLookup.crr(222054)));
            dictionary.Add(StringLookup.crr(221981), new Guid(StringLookup.crr(221996)));
            dictionary.Add(StringLookup.crr(221379), new Guid(StringLookup.crr(221407)));
            dictionary.Add(StringLookup.crr(221426), new Guid(StringLookup.crr(221317)));
            dictionary.Add(StringLookup.crr(221368), new Guid(StringLookup.crr(221366)));
            dictionary.Add(StringLookup.crr(221293), new Guid(StringLookup.crr(221282)));
            dictionary.Add(StringLookup.crr(221209), new Guid(StringLookup.crr(221227)));
            dictionary.Add(StringLookup.crr(221646), new Guid(StringLookup.crr(221639)));
            dictionary.Add(StringLookup.crr(221690), new Guid(StringLookup.crr(221685)));
            dictionary.Add(StringLookup.crr(221608), new Guid(StringLookup.crr(221602)));
            dictionary.Add(StringLookup.crr(221529), new Guid(StringLookup.crr(221522)));
            dictionary.Add(StringLookup.crr(221449), new Guid(StringLookup.crr(221447)));
            dictionary.Add(StringLookup.crr(221498), new Guid(StringLookup.crr(221489)));
            dictionary.Add(StringLookup.crr(222932), new Guid(StringLookup.crr(222969)));
            dictionary.Add(StringLookup.crr(222876), new Guid(StringLookup.crr(222880)));
            dictionary.Add(StringLookup.crr(222791), new Guid(StringLookup.crr(222831)));
            dictionary.Add(StringLookup.crr(222722), new Guid(StringLookup.crr(222744)));
            dictionary.Add(StringLookup.crr(222783), new Guid(StringLookup.crr(222773)));
            dictionary.Add(StringLookup.crr(223208), new Guid(StringLookup.crr(223201)));
            dictionary.Add(StringLookup.crr(223108), new Guid(StringLookup.crr(223144)));
            dictionary.Add(StringLookup.crr(223055), new Guid(StringLookup.crr(223070)));
            dictionary.Add(StringLookup.crr(223093), new Guid(StringLookup.crr(222982)));
            dictionary.Add(StringLookup.crr(223037), new Guid(StringLookup.crr(223028)));
            dictionary.Add(StringLookup.crr(222443), new Guid(StringLookup.crr(222438)));
            dictionary.Add(StringLookup.crr(222365), new Guid(StringLookup.crr(222376)));
            dictionary.Add(StringLookup.crr(222287), new Guid(StringLookup.crr(222299)));
            dictionary.Add(StringLookup.crr(222334), new Guid(StringLookup.crr(222208)));
            dictionary.Add(StringLookup.crr(222247), new Guid(StringLookup.crr(222657)));
            dictionary.Add(StringLookup.crr(222692), new Guid(StringLookup.crr(222607)));
            dictionary.Add(StringLookup.crr(222626), new Guid(StringLookup.crr(222536)));
            dictionary.Add(StringLookup.crr(222575), new Guid(StringLookup.crr(222581)));
            dictionary.Add(StringLookup.crr(222504), new Guid(StringLookup.crr(222502)));
            dictionary.Add(StringLookup.crr(223965), new Guid(StringLookup.crr(223958)));
            dictionary.Add(StringLookup.crr(223885), new Guid(StringLookup.crr(223896)));
            dictionary.Add(StringLookup.crr(223935), new Guid(StringLookup.crr(223926)));
            dictionary.Add(StringLookup.crr(223853), new Guid(StringLookup.crr(223866)));
            dictionary.Add(StringLookup.crr(223761), new Guid(StringLookup.crr(223779)));
            dictionary.Add(StringLookup.crr(224198), new Guid(StringLookup.crr(224215)));
            dictionary.Add(StringLookup.crr(224138), new Guid(StringLookup.crr(224147)));
            dictionary.Add(StringLookup.crr(224182), new Guid(StringLookup.crr(224092)));
            dictionary.Add(StringLookup.crr(224115), new Guid(StringLookup.crr(224026)));
            dictionary.Add(StringLookup.crr(224049), new Guid(StringLookup.crr(223429)));
            dictionary.Add(StringLookup.crr(223480), new Guid(StringLookup.crr(223472)));
            dictionary.Add(StringLookup.crr(223383), new Guid(StringLookup.crr(223397)));
            dictionary.Add(StringLookup.crr(223320), new Guid(StringLookup.crr(223339)));
            dictionary.Add(StringLookup.crr(223246), new Guid(StringLookup.crr(223249)));
            dictionary.Add(StringLookup.crr(223284), new Guid(StringLookup.crr(223687)));
            dictionary.Add(StringLookup.crr(223738), new Guid(StringLookup.crr(223733)));
            dictionary.Add(StringLookup.crr(223656), new Guid(StringLookup.crr(223672)));
            dictionary.Add(StringLookup.crr(223583), new Guid(StringLookup.crr(223599)));
            // Returned without caching, so changes a caller makes to this dictionary do not reach
            // later calls, and each call repeats every lookup and every parse.
            return dictionary;
        }
        /// <summary>
        /// Same pattern as OTB_GUIDs for a separate set of pairs, but static, so it needs no
        /// instance. Its keys are not checked against those of OTB_GUIDs, so merging the two
        /// dictionaries with Add would throw on any key they share.
        /// </summary>
        private static Dictionary<string, Guid> AdditionalGuids()
        {
            Dictionary<string, Guid> dictionary = new System.Collections.Generic.Dictionary<string, System.Guid>();
            // The same rules hold as in OTB_GUIDs: GUID text that cannot be parsed throws
            // FormatException, and a repeated key throws ArgumentException; either one leaves the
            // method without a result.
            dictionary.Add(StringLookup.crr(24587), new Guid(StringLookup.crr(223490)));
            dictionary.Add(StringLookup.crr(223545), new Guid(StringLookup.crr(223542)));
            dictionary.Add(StringLookup.crr(225005), new Guid(StringLookup.crr(225010)));
            dictionary.Add(StringLookup.crr(224937), new Guid(StringLookup.crr(224942)));
            dictionary.Add(StringLookup.crr(224837), new Guid(StringLookup.crr(224850)));
            dictionary.Add(StringLookup.crr(224777), new Guid(StringLookup.crr(224773)));
            dictionary.Add(StringLookup.crr(224824), new Guid(StringLookup.crr(224822)));
            dictionary.Add(StringLookup.crr(225261), new Guid(StringLookup.crr(225278)));
            dictionary.Add(StringLookup.crr(225173), new Guid(StringLookup.crr(225211)));
            dictionary.Add(StringLookup.crr(225118), new Guid(StringLookup.crr(225124)));
            dictionary.Add(StringLookup.crr(225051), new Guid(StringLookup.crr(225057)));
            dictionary.Add(StringLookup.crr(224452), new Guid(StringLookup.crr(224490)));
            dictionary.Add(StringLookup.crr(224385), new Guid(StringLookup.crr(224407)));
            dictionary.Add(StringLookup.crr(224330), new Guid(StringLookup.crr(224336)));
            dictionary.Add(StringLookup.crr(224375), new Guid(StringLookup.crr(224285)));
            dictionary.Add(StringLookup.crr(224304), new Guid(StringLookup.crr(224710)));
            dictionary.Add(StringLookup.crr(224765), new Guid(StringLookup.crr(224642)));
            // A fresh instance on every call, as with OTB_GUIDs, so callers may change it without
            // affecting other callers.
            return dictionary;
        }
    }
}
