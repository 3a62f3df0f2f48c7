/*
 * Chooses a component code string for a Revit element, with one helper per kind of element:
 * electrical names, walls, structural foundations, doors and windows, floors, furniture and
 * casework, and roofs. Each helper runs an ordered chain of tests and returns the code of the
 * first test that holds, so an earlier, narrower test shadows a later, broader one. The tests
 * cover a system class, the Revit type's class, kind or function, and uppercase keywords in the
 * name. When nothing matches, the electrical, foundation, door and furniture helpers return an
 * empty string, floors and roofs fall back to a default code, and walls always end with one of
 * four codes. Only the furniture helper writes shared state, the RefCompClass field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace ObvoLia
{
    internal partial class NS3457Calculator
    {
        private string ComponentElectricalDetectionByName(string NAME)
        {
            // A null or empty name returns an empty string before ToUpper is called, so callers
            // must treat an empty result as meaning no match.
            if (string.IsNullOrEmpty(NAME))
                return string.Empty;
            // ToUpper makes the case-sensitive Contains checks below match the uppercase literals
            // whatever casing the name had.
            NAME = NAME.ToUpper();
            if (NAME.Contains("SPOT") || NAME.Contains("DOWNLIGHT"))
                return "UPA";
            // Order matters throughout this chain: a name with both ASPIRASJON and SENTRAL must be
            // caught here, or the broader SENTRAL test further down would return FSC instead of
            // RZF.
            if (NAME.Contains("ASPIRASJON") && NAME.Contains("SENTRAL"))
                return "RZF";
            else if (NAME.Contains("KNX") || NAME.Contains("DALI"))
                return "XSA";
            else if (NAME.Contains("KJØL") && !NAME.Contains("FRYS"))
                return "FKZ";
            else if (!NAME.Contains("KJØL") && NAME.Contains("FRYS"))
                return "GFA";
            else if (NAME.Contains("TØRKESKAP") || NAME.Contains("VARMESKAP"))
                return "GTZ";
            else if (NAME.Contains("FORDELING") || NAME.Contains("SENTRAL") || NAME.Contains("SKAP"))
                return "FSC";
            else if (NAME.Contains("ALARM") || NAME.Contains("SIRENE") || (NAME.Contains("OPTISK") && !(NAME.Contains("DETEKTOR") || NAME.Contains("FØLER") || NAME.Contains("SENSOR"))))
                return "XHZ";
            else if (NAME.Contains("KORTLESER") || NAME.Contains("KODE"))
                return "RKZ";
            else if (NAME.Contains("DIMMER"))
                return "SIZ";
            else if (NAME.Contains("NØDSTOPP"))
                return "XSC";
            else if (NAME.Contains("JORD") && NAME.Contains("BRYTER"))
                return "QEA";
            else if (NAME.Contains("BRYTER") || NAME.Contains("KNAPP"))
                return "XSA";
            else if (NAME.Contains("GASS") && (NAME.Contains("DETEKTOR") || NAME.Contains("FØLER") || NAME.Contains("SENSOR")))
                return "RYD";
            else if (NAME.Contains("RØYK") && (NAME.Contains("DETEKTOR") || NAME.Contains("FØLER") || NAME.Contains("SENSOR")))
                return "RYE";
            else if (NAME.Contains("IONISK"))
                return "RZC";
            else if (NAME.Contains("VARME") && (NAME.Contains("DETEKTOR") || NAME.Contains("FØLER") || NAME.Contains("SENSOR")))
                return "RZD";
            else if (NAME.Contains("FLAMME") && (NAME.Contains("DETEKTOR") || NAME.Contains("FØLER") || NAME.Contains("SENSOR")))
                return "RZE";
            else if (NAME.Contains("OPTISK"))
                return "RZA";
            else if (NAME.Contains("ASPIRASJON"))
                return "RZF";
            else if (NAME.Contains("BEVEGELSE") && (NAME.Contains("DETEKTOR") || NAME.Contains("FØLER") || NAME.Contains("SENSOR")))
                return "RBA";
            else if (NAME.Contains("TELEFON"))
                return "UTZ";
            else if (NAME.Contains("UPS"))
                return "NBA";
            else if (NAME.Contains("HØYTTALER") || NAME.Contains("SPEAKER"))
                return "UHZ";
            else if (NAME.Contains("KAMERA"))
                return "RAA";
            else if (NAME.Contains("UTTAK") && NAME.Contains("DATA"))
                return "UDA";
            else if (NAME.Contains("SPREDENETT"))
                return "UDA";
            else if (NAME.Contains("STIKK") || NAME.Contains("KONTAKT") || NAME.Contains("UTTAK"))
                return "UEA";
            else if (NAME.Contains("BATTERI") && (NAME.Contains("LEDE") || NAME.Contains("MARKERING") || NAME.Contains("NØD")))
                return "UNB";
            else if (NAME.Contains("LEDE") || NAME.Contains("MARKERING") || NAME.Contains("NØD"))
                return "UNA";
            else if (NAME.Contains("KONTROLLER"))
                return "OS";
            else if (NAME.Contains("DATA"))
                return "UDA";
            else if (NAME.Contains("MANUELL") && NAME.Contains("MELDER"))
                return "XSE";
            else if (NAME.Contains("BRANNMANN"))
                return "UKZ";
            else if (NAME.Contains("STRØMSKINNE"))
                return "KOZ";
            else if (NAME.Contains("SKINNE") && NAME.Contains("HØY"))
                return "KSE";
            else if (NAME.Contains("SKINNE") && NAME.Contains("LAV"))
                return "KSF";
            else if (NAME.Contains("SKINNE"))
                return "KS";
            else if (NAME.Contains("KANAL") && NAME.Contains("SENGEROM"))
                return "KKD";
            else if (NAME.Contains("INSTALLASJON"))
                return "KKC";
            else if (NAME.Contains("GRENSTAV"))
                return "KKE";
            else if (NAME.Contains("GULVBOKS"))
                return "KKF";
            else if (NAME.Contains("STOLPE") || NAME.Contains("MAST"))
                return "KMA";
            else if (NAME.Contains("UTV") && (NAME.Contains("TEMPE") || NAME.Contains("TERMOMETER")))
                return "RTD";
            else if (NAME.Contains("TEMPE") || NAME.Contains("TERMOMETER"))
                return "RTC";
            else if (NAME.Contains("VIFTE"))
                return "JVZ";
            else if (NAME.Contains("REKKEKLEMME"))
                return "XXZ";
            else if (NAME.Contains("MOTOR"))
                return "IMZ";
            else if (NAME.Contains("TV"))
                return "UMZ";
            else if (NAME.Contains("SOLCELLE") || NAME.Contains("SOLAR"))
                return "ICA";
            else if (NAME.Contains("KABELBRO"))
                return "CRB";
            else if (NAME.Contains("LYNVERN") || NAME.Contains("LYNAV"))
                return "QYZ";
            else if (NAME.Contains("NEDHENGT") || NAME.Contains("PENDANT"))
                return "UPE";
            else if (NAME.Contains("VASKEMASKIN"))
                return "GVB";
            else if (NAME.Contains("OPPVASKMASKIN"))
                return "GVA";
            else if (NAME.Contains("LAMP"))
                return "UPA";
            else if (NAME.Contains("BOLLARD"))
                return "UPI";
            else
                return string.Empty;
        }
        /// <summary>
        /// Fixed RefPriSysClass values decide the code at once, without reading the wall type. For
        /// other walls the code comes from curtain kind, wall function, name keywords, and finally
        /// whether the wall is structural and whether its function is exterior or soffit.
        /// </summary>
        private string GetWallCompCode(CodeStructure item)
        {
            string revitTypeName = "";
            if (item.RefPriSysClass == "2310")
                return "AVA";
            if (item.RefPriSysClass == "2320")
                return "AVC";
            if (item.RefPriSysClass == "2410")
                return "AVB";
            if (item.RefPriSysClass == "2420")
                return "AVD";
            if (item.RefPriSysClass == "2350")
                return "EBA";

            // revitTypeName stays empty and wallFunction stays Interior when there is no element
            // type, so such walls end up as AVB or AVD.
            WallType wallType = item.ElementType as WallType;
            WallFunction wallFunction = WallFunction.Interior;

            if (wallType != null)
            {
                revitTypeName = wallType.Name.ToUpper();
                wallFunction = wallType.Function;
            }
            else if (item.ElementType != null)
            {
                revitTypeName = item.ElementType.Name.ToUpper();
                string functionValue;

                if (SharedParameterFactory.GetStringValueStringSafe(item.ElementType, BuiltInParameter.FUNCTION_PARAM, out functionValue))
                {
                    // For types that are not WallType, the function parameter's text is parsed
                    // into a WallFunction. Enum.Parse throws when the text is neither a
                    // WallFunction name nor a number.
                    wallFunction = (WallFunction)Enum.Parse(typeof(WallFunction), functionValue);
                }
            }

            string componentCode = string.Empty;
            // A curtain wall can only be recognised through a real WallType. Names and functions
            // are tested after the kind, so the first match in this order decides.
            if (wallType != null && wallType.Kind == WallKind.Curtain)
            {
                componentCode = "AVC";

            }
            else if (wallFunction.Equals(WallFunction.Foundation))
            {
                componentCode = "AHF";
            }
            else if (wallFunction.Equals(WallFunction.Retaining))
            {
                componentCode = "AVA";
            }
            else if (revitTypeName.Contains("STØTTE"))
            {
                componentCode = "AVA";
            }
            else if (revitTypeName.Contains("GESIMS"))
            {
                componentCode = "AVC";
            }

            if (!string.IsNullOrEmpty(componentCode))
                return componentCode;


            // Structural status comes from the wall instance. Type names with load-bearing
            // material keywords are promoted to structural even when that check says no.
            var isStructural = CodeTrackerUtils.WallIsStructural(item.Element as Wall);

            if (!isStructural)
            {
                if (CodeTrackerUtils.MatchName(new List<string> { "BETONG", "BÆRENDE", "STØP", "LECA", "MUR", "CONCRETE" }, revitTypeName))
                {
                    isStructural = true;
                }
            }

            // Exterior and soffit walls map to AVA or AVC, and every other function maps to AVB or
            // AVD. For example, an interior type named "BETONG 200" is promoted by the keyword and
            // returns AVB.
            if (wallFunction == WallFunction.Exterior || wallFunction == WallFunction.Soffit)
            {
                if (isStructural)
                    return "AVA";
                return "AVC";
            }
            else
            {
                if (isStructural)
                    return "AVB";
                return "AVD";
            }
        }
        /// <summary>
        /// Pile keywords in the family and type name win over the type class. Wall-foundation types
        /// give AHF, floor types give AHG, and anything else gives an empty string.
        /// </summary>
        private string GetStructFoundComponentCode(CodeStructure item)
        {
            string componentCode = string.Empty;
            if (CodeTrackerUtils.MatchName(new List<string> { "PEL", "PILE" }, item.FamilyAndType))
                componentCode = "AHA";
            else if (item.ElementType is WallFoundationType)
                componentCode = "AHF";
            else if (item.ElementType is FloorType)
                componentCode = "AHG";
            return componentCode;
        }
        private string GetDoorWinComponentCode(CodeStructure item)
        {
            string familyName = item.FamilyAndType;
            string result = string.Empty;
            // The category comes from the instance when there is one, otherwise from the type.
            ElementId categoryId = item.Element != null ? item.Element.Category.Id : item.ElementType.Category.Id;

            // Everything in the Windows category is DVZ, whatever its name.
            if (categoryId == new ElementId(BuiltInCategory.OST_Windows))
            {
                return "DVZ";
            }
            // A family instance hosted by a roof is also treated as DVZ, for example a door family
            // placed in a roof.
            if (item.Element is FamilyInstance fi && fi.Host is RoofBase)
            {
                return "DVZ";
            }

            result = string.Empty;
            if (CodeTrackerUtils.MatchName(new List<string> { "UTSPARING" }, familyName))
            {
                result = "AUA";
            }
            else if (CodeTrackerUtils.MatchName(new List<string> { "PORT" }, familyName) && !CodeTrackerUtils.MatchName(new List<string> { "PORTAL" }, familyName))
            {
                result = "DPZ";
            }
            else if (CodeTrackerUtils.MatchName(new List<string> { "FOLDE", "SLIDING", "SAXI" }, familyName))
            {
                result = "DFZ";
            }
            else if (CodeTrackerUtils.MatchName(new List<string> { "LUKE" }, familyName))
            {
                result = "DLB";
            }
            else if (CodeTrackerUtils.MatchName(new List<string> { "TILFLUKT" }, familyName))
            {
                result = "DTZ";
            }
            if (!string.IsNullOrEmpty(result))
                return result;

            // Past the name tests, the code depends only on the type's function parameter. A
            // missing type or parameter returns an empty string.
            if (item.ElementType == null)
                return string.Empty;

            Parameter parameter = item.ElementType.get_Parameter(BuiltInParameter.FUNCTION_PARAM);
            if (parameter == null)
                return string.Empty;

            // The displayed value must equal exactly "Interior" or "Exterior"; any other text
            // leaves result empty.
            string value = parameter.AsValueString() ?? "";
            if (value.Equals("Interior"))
            {
                result = "DIZ";
            }
            else if (value.Equals("Exterior"))
            {
                result = "DUZ";
            }

            return result;
        }

        /// <summary>
        /// Keywords are tested in order. A name matching none of them, such as an unknown deck
        /// type, defaults to ADA, so this method never returns an empty string.
        /// </summary>
        private string GetFloorComponentCode(string FAMILY_TYPE)
        {
            string componentCode = string.Empty;
            // GRUNN is tested first, so a name with both GRUNN and BETONG gives AHG, not ADA.
            if (CodeTrackerUtils.MatchName(new List<string> { "GRUNN" }, FAMILY_TYPE))
                componentCode = "AHG";
            else if (CodeTrackerUtils.MatchName(new List<string> { "SÅLE", "FUNDAMENT" }, FAMILY_TYPE))
                componentCode = "AHF";
            else if (CodeTrackerUtils.MatchName(new List<string> { "REPO", "LANDING" }, FAMILY_TYPE))
                componentCode = "CTC";
            else if (CodeTrackerUtils.MatchName(new List<string> { "BALKONG" }, FAMILY_TYPE))
                componentCode = "CBZ";
            else if (CodeTrackerUtils.MatchName(new List<string> { "PLASSTØPT", "BETONG" }, FAMILY_TYPE))
                componentCode = "ADA";
            else if (CodeTrackerUtils.MatchName(new List<string> { "HULLDEKKE", "TRP" }, FAMILY_TYPE))
                componentCode = "AEA";
            else if (CodeTrackerUtils.MatchName(new List<string> { "BJELKELAG" }, FAMILY_TYPE))
                componentCode = "ADA";
            else if (CodeTrackerUtils.MatchName(new List<string> { "DATA" }, FAMILY_TYPE))
                componentCode = "AOB";
            else if (CodeTrackerUtils.MatchName(new List<string> { "PÅSTØP", "OPPFOR" }, FAMILY_TYPE))
                componentCode = "AOA";
            if (string.IsNullOrEmpty(componentCode))
                componentCode = "ADA";
            return componentCode;
        }

        /// <summary>
        /// Uses case-sensitive Contains against uppercase literals, so FAMILYTYPE must already be
        /// uppercase and not null. Tests run in order and the first match returns.
        /// </summary>
        private string GetFurnCaseComponentCode(string FAMILYTYPE)
        {
            // Fire-hose and hose cabinets must be caught before the generic SKAP entry in the
            // storage list, which would return FSA.
            if (FAMILYTYPE.Contains("BRANN") && FAMILYTYPE.Contains("SKAP"))
                return "UOB";
            if (FAMILYTYPE.Contains("SLANGE") && FAMILYTYPE.Contains("SKAP"))
                return "UOB";
            var FZO_CodeList = new List<string>() { "STOL", "CHAIR", "STOOL", "SITTEBENK", "SOFA", "SENG", "CHAIR", };
            // Seating is tested before the GBA list, so "SITTEBENK" returns FOZ rather than
            // matching BENK.
            foreach (var item in FZO_CodeList) if (FAMILYTYPE.Contains(item)) return "FOZ";
            // A name containing both KJØL and FRYS skips both tests. For example, "KJØL/FRYSESKAP"
            // reaches the storage list through SKAP and returns FSA.
            if (FAMILYTYPE.Contains("KJØL") && !FAMILYTYPE.Contains("FRYS"))
                return "FKZ";
            else if (!FAMILYTYPE.Contains("KJØL") && FAMILYTYPE.Contains("FRYS"))
                return "GFA";
            // "KJØLESKAP", "FRYSESKAP", "TØRKESKAP" and "VARMESKAP" contain "SKAP", so these
            // checks come before the storage list.
            var GTZ_CodeList = new List<string>() { "TØRKESKAP", "VARMESKAP" };
            foreach (var item in GTZ_CodeList) if (FAMILYTYPE.Contains(item)) return "GTZ";
            var FSA_CodeList = new List<string>() { "SKAP", "HYLLE", "SHELF", "SKAB", "SKUFF", "RACK", "GARDEROBE", "KJØKKENMODUL", "STORAGE", };
            foreach (var item in FSA_CodeList) if (FAMILYTYPE.Contains(item)) return "FSA";
            if (FAMILYTYPE.Contains("TAVLE"))
                return "GBB";
            var GBA_CodeList = new List<string>() { "BENK", "BORD", "TABLE", "TAVLE", "PLATE", "DESK", "BENCH" };
            foreach (var item in GBA_CodeList) if (FAMILYTYPE.Contains(item)) return "GBA";
            // DISK is tested after the GBA list, which contains DESK but not DISK.
            if (FAMILYTYPE.Contains("DISK"))
                return "FDA";
            if (FAMILYTYPE.Contains("SKRANKE"))
                return "FDB";
            if (FAMILYTYPE.Contains("SPEIL"))
                return "FTZ";
            var FHZ_CodeList = new List<string>() { "HYLLE", "REOL" };
            foreach (var item in FHZ_CodeList) if (FAMILYTYPE.Contains(item)) return "FHZ";
            // VASKEMASKIN must be tested before the sanitary group below, whose VASK test would
            // otherwise return NYZ for washing machines.
            if (FAMILYTYPE.Contains("VASKEMASKIN"))
                return "GVB";
            if (FAMILYTYPE.Contains("OPPVASKMASKIN"))
                return "GVA";
            if (FAMILYTYPE.Contains("HOLDER"))
                return "GXZ";
            if (FAMILYTYPE.Contains("AVFALL"))
                return "GYZ";
            if (FAMILYTYPE.Contains("AUTOMAT"))
                return "GAZ";
            if (FAMILYTYPE.Contains("DEKONTAMINATOR"))
                return "GDZ";
            if (FAMILYTYPE.Contains("AUTOKLAV"))
                return "GEZ";
            var GGA_CodeList = new List<string>() { "GARDIN", "FORHENG", "SKJERM" };
            foreach (var item in GGA_CodeList) if (FAMILYTYPE.Contains(item)) return "GGA";
            // These last three groups also store the code in the RefCompClass field. Every earlier
            // return leaves that field unchanged.
            if (FAMILYTYPE.Contains("WC") || FAMILYTYPE.Contains("TOALETT") || FAMILYTYPE.Contains("URINAL") || FAMILYTYPE.Contains("TOILET"))
                return RefCompClass = "NXZ";
            else if (FAMILYTYPE.Contains("SERVANT") || FAMILYTYPE.Contains("VASK") || FAMILYTYPE.Contains("KAR") || FAMILYTYPE.Contains("SINK"))
                return RefCompClass = "NYZ";
            else if (FAMILYTYPE.Contains("DUSJ") || FAMILYTYPE.Contains("KABINETT") || FAMILYTYPE.Contains("SHOWER"))
                return RefCompClass = "FIZ";
            else
                return string.Empty;
        }

        /// <summary>
        /// Sloped glazing is recognised by its exact family name, and curtain systems by their type
        /// class. After that, case-sensitive keywords in FamilyAndType are tested. A roof matching
        /// nothing defaults to ADB, so this method never returns an empty string.
        /// </summary>
        private string GetRoofComponentCode(CodeStructure item)
        {
            string componentCode = string.Empty;
            // The null-conditional makes a missing element type skip this test instead of
            // throwing.
            if (item.ElementType?.FamilyName == "Sloped Glazing")
                componentCode = "AGZ";
            else if (item.ElementType is CurtainSystemType)
                componentCode = "DVZ";
            else if (item.FamilyAndType.Contains("PREFAB") || item.FamilyAndType.Contains("ELEMENT"))
                componentCode = "AEB";
            else if (item.FamilyAndType.Contains("BALDAKIN"))
                componentCode = "CCZ";

            if (string.IsNullOrEmpty(componentCode))
                componentCode = "ADB";
            return componentCode;
        }
    }

}
