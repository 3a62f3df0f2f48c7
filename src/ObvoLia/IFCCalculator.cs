/*
 * Gives a Revit element, wrapped in a CodeStructure, an IFC product type and a predefined
 * enumeration, and loads a semicolon-separated mapping table from component and system to IFC
 * type. The constructor first reads an optional code page from the document's global parameters.
 * It then uses that code page to parse RLOM.csv and builds three lookups over the same rows.
 * AnalyzeIFC switches on the element's category id and either sets the two item fields directly or
 * passes an upper-cased family-and-type name to keyword helpers, where the first rule that matches
 * in source order wins. A static, lazily grouped view of an IFC schema list is shared by all
 * instances.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.IFC;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.VisualBasic.FileIO;
using System.Windows.Forms;
using Autodesk.Revit.UI;

namespace ObvoLia
{
    /// <summary>
    /// Results are written into the CodeStructure passed in, not returned. An item whose category
    /// or name matches no rule usually keeps the IfcProductType and IfcPredefinedEnum it already
    /// had, but the electrical path clears both fields first.
    /// </summary>
    class IFCCalculator
    {
        /// <summary>
        /// Cache behind IFCSchema. Once built it is never rebuilt, so it stays tied to the list
        /// that _IFCSchema held at the first read.
        /// </summary>
        private static IEnumerable<IGrouping<string, IFCSchemaEntity>> m_IFCSchema;
        /// <summary>
        /// Must be assigned before IFCSchema is first read, because GroupBy on a null source throws
        /// ArgumentNullException.
        /// </summary>
        public static List<IFCSchemaEntity> _IFCSchema;
        public static IEnumerable<IGrouping<string, IFCSchemaEntity>> IFCSchema
        {
            get
            {
                if (m_IFCSchema == null)
                {
                    // GroupBy is deferred, so the cached query regroups the captured list each
                    // time it is enumerated. Items added later to that same list appear, but
                    // assigning a new list to _IFCSchema afterwards has no effect.
                    m_IFCSchema = _IFCSchema.GroupBy(t => t.Domain);
                }
                return m_IFCSchema;
            }
        }

        private Document Doc { get; set; }

        /// <summary>
        /// Keyed by the third CSV column. Indexing with a key that has no rows yields an empty
        /// sequence rather than throwing.
        /// </summary>
        public ILookup<string, IFCMapItem> IfcToCode { get; set; }

        /// <summary>
        /// Keyed by the first CSV column, so several rows naming the same component come back
        /// together under one key.
        /// </summary>
        public ILookup<string, IFCMapItem> ComponentToIfc { get; set; }

        /// <summary>
        /// Keyed by the second CSV column. All three lookups hold the same IFCMapItem objects, only
        /// indexed differently.
        /// </summary>
        public ILookup<string, IFCMapItem> SystemToIfc { get; set; }

        private CodeTrackerStorageEx Settings { get; set; }

        /// <summary>
        /// Code page used to decode RLOM.csv. It is 1252 unless the document's IfcDataCodePage
        /// global parameter names an encoding listed by Encoding.GetEncodings.
        /// </summary>
        private int Codepage { get; set; } = 1252;

        public IFCCalculator(Document doc, CodeTrackerStorageEx settings)
        {
            Doc = doc;
            Codepage = 1252;
            // Order matters here. Doc must already be set because GetCodePage reads the global
            // parameter from it, and Codepage must be settled before LoadRLOM decodes the file.
            int codepage;
            if (GetCodePage("IfcDataCodePage", out codepage))
            {
                Codepage = codepage;
            }
            Settings = settings;
            List<IFCMapItem> items;
            // The return value is not checked. A missing file leaves items empty, and a failure
            // partway leaves it partly filled, so the lookups below are empty or partial but never
            // null.
            LoadRLOM(out items);
            IfcToCode = items.ToLookup(t => t.IFCType);
            ComponentToIfc = items.ToLookup(t => t.Component);
            SystemToIfc = items.ToLookup(t => t.System);
        }

        /// <summary>
        /// Switches on the category id of the element's type when there is one, otherwise on the
        /// element's own category. Categories not listed fall to default and leave the item
        /// unchanged.
        /// </summary>
        public void AnalyzeIFC(CodeStructure item)
        {
            // ToUpper uses the current culture. The upper-cased copy feeds the keyword checks,
            // while the structural cases below pass FamilyAndType in its original case to
            // MatchName.
            string FAMILYTYPE = item.FamilyAndType.ToUpper();
            switch (
                (item.ElementType == null ? item.Element.Category.Id : item.ElementType.Category.Id).Value)
            {
                // A pile name match wins over the type-based checks. A foundation type that is
                // neither WallFoundationType nor FloorType gets no values.
                case -2001300: //StructuralFoundationCategory:
                    if (CodeTrackerUtils.MatchName(new List<string> { "PEL", "PILE" }, item.FamilyAndType, ""))
                    {
                        item.IfcProductType = "IfcPileType";
                        item.IfcPredefinedEnum = "NOTDEFINED";
                        break;
                    }
                    if (item.ElementType is WallFoundationType)
                    {
                        item.IfcProductType = "IfcFootingType";
                        item.IfcPredefinedEnum = "STRIP_FOOTING";
                        break;
                    }
                    if (item.ElementType is FloorType)
                    {
                        item.IfcProductType = "IfcSlabType";
                        item.IfcPredefinedEnum = "BASESLAB";
                        break;
                    }
                    break;
                // Only the name decides between PILASTER and the COLUMN fallback, so every
                // structural column is assigned a value.
                case -2001330: //StructuralColumnsCategory:
                    if (CodeTrackerUtils.MatchName(new List<string> { "PILASTER" }, item.FamilyAndType, ""))
                    {
                        item.IfcProductType = "IfcColumnType";
                        item.IfcPredefinedEnum = "PILASTER";
                        break;
                    }
                    item.IfcProductType = "IfcColumnType";
                    item.IfcPredefinedEnum = "COLUMN";
                    break;
                case -2001320: //StructuralFramingCategory:
                    if (CodeTrackerUtils.MatchName(new List<string> { "HULL" }, item.FamilyAndType, ""))
                    {
                        item.IfcProductType = "IfcBeamType";
                        item.IfcPredefinedEnum = "HOLLOWCORE";
                        break;
                    }
                    item.IfcProductType = "IfcBeamType";
                    item.IfcPredefinedEnum = "BEAM";
                    break;
                // Walls get values only for concrete or parapet names; any other wall keeps its
                // existing values. The concrete test runs first, so a name with both kinds of
                // keyword becomes SOLIDWALL.
                case -2000011: //WallsCategory:
                    if (CodeTrackerUtils.MatchName(new List<string> { "BETONG", "CONCRETE" }, FAMILYTYPE, ""))
                    {
                        item.IfcProductType = "IfcWallType";
                        item.IfcPredefinedEnum = "SOLIDWALL";
                        break;
                    }
                    if (CodeTrackerUtils.MatchName(new List<string> { "GESIMS", "PARAPET" }, FAMILYTYPE, ""))
                    {
                        item.IfcProductType = "IfcWallType";
                        item.IfcPredefinedEnum = "PARAPET";
                        break;
                    }
                    break;
                case -2000023: //DoorsCategory:
                    // Doors and windows whose names match these keywords become IfcOpeningElement
                    // instead of a door or window type.
                    if (CodeTrackerUtils.MatchName(new List<string> { "UTSPARING", "HULL" }, FAMILYTYPE, ""))
                    {
                        item.IfcProductType = "IfcOpeningElement";
                        item.IfcPredefinedEnum = "OPENING";
                        break;
                    }
                    item.IfcProductType = "IfcDoorType";
                    item.IfcPredefinedEnum = "DOOR";
                    break;
                case -2000014: //WindowsCategory:
                    if (CodeTrackerUtils.MatchName(new List<string> { "UTSPARING", "HULL" }, FAMILYTYPE, ""))
                    {
                        item.IfcProductType = "IfcOpeningElement";
                        item.IfcPredefinedEnum = "OPENING";
                        break;
                    }
                    // The skylight decision rests on the instance's host. A window hosted by
                    // anything other than a roof, or an element that is not a FamilyInstance,
                    // falls through to WINDOW.
                    FamilyInstance instance = item.Element as FamilyInstance;
                    if (instance != null && instance.Host is RoofBase)
                    {
                        item.IfcProductType = "IfcWindowType";
                        item.IfcPredefinedEnum = "SKYLIGHT";
                        break;
                    }
                    item.IfcProductType = "IfcWindowType";
                    item.IfcPredefinedEnum = "WINDOW";
                    break;
                case -2000032: //FloorsCategory:
                    // A type flagged as a foundation slab becomes BASESLAB before the name is
                    // examined. Otherwise, REPO or LANDING anywhere in the upper-cased name gives
                    // LANDING, and every other floor gives FLOOR.
                    FloorType floorType = item.ElementType as FloorType;
                    if (floorType != null && floorType.IsFoundationSlab)
                    {
                        item.IfcProductType = "IfcSlabType";
                        item.IfcPredefinedEnum = "BASESLAB";
                        break;
                    }
                    if (FAMILYTYPE.Contains("REPO") || FAMILYTYPE.Contains("LANDING"))
                    {
                        item.IfcProductType = "IfcSlabType";
                        item.IfcPredefinedEnum = "LANDING";
                        break;
                    }
                    item.IfcProductType = "IfcSlabType";
                    item.IfcPredefinedEnum = "FLOOR";
                    break;
                case -2000038: //CeilingsCategory:
                    item.IfcProductType = "IfcCoveringType";
                    item.IfcPredefinedEnum = "CEILING";
                    break;
                case -2000170: //CurtainWallPanelsCategory:
                    item.IfcProductType = "IfcPlateType";
                    item.IfcPredefinedEnum = "CURTAIN_PANEL";
                    break;
                case -2000340: //CurtainWallMullionsCategory:
                    item.IfcProductType = "IfcMemberType";
                    item.IfcPredefinedEnum = "MULLION";
                    break;
                case -2000035: //RoofsCategory:
                    // A roof without a type gets nothing, because each check below needs the type.
                    if (item.ElementType == null)
                    {
                        break;
                    }
                    // This comparison is exact and case-sensitive on the family name. Both it and
                    // a curtain system type end as SKYLIGHT; every other typed roof becomes
                    // FLAT_ROOF.
                    if (item.ElementType.FamilyName == "Sloped Glazing")
                    {
                        item.IfcProductType = "IfcWindowType";
                        item.IfcPredefinedEnum = "SKYLIGHT";
                        break;
                    }
                    if (item.ElementType is CurtainSystemType)
                    {
                        item.IfcProductType = "IfcWindowType";
                        item.IfcPredefinedEnum = "SKYLIGHT";
                        break;
                    }
                    item.IfcProductType = "IfcRoofType";
                    item.IfcPredefinedEnum = "FLAT_ROOF";
                    break;
                case -2001392:
                    // Mapped straight to a strip footing with no name check.
                    item.IfcProductType = "IfcFootingType";
                    item.IfcPredefinedEnum = "STRIP_FOOTING";
                    break;
                // Furniture, furniture systems, casework and, further down, speciality equipment
                // all share the keyword chain in GetIFCFurnitureEnum.
                case -2000080: //FurnitureCategory:
                case -2001100: //FurnitureSystemsCategory:
                case -2001000: //CaseworkCategory:
                    GetIFCFurnitureEnum(item);
                    break;
                case -2000180: //RampsCategory:
                    item.IfcProductType = "IfcRampType";
                    item.IfcPredefinedEnum = "NOTDEFINED";
                    break;
                case -2001160: //PlumbingFixturesCategory:
                    // Plumbing fixtures use only the sanitary keyword rules, not the full
                    // furniture chain.
                    GetIfcSanitaryTerminalType(item, FAMILYTYPE);
                    break;
                // These ids, together with the commented electrical and lighting categories, all
                // go through the electrical keyword table.
                case -2008083:
                case -2001040: //ElectricalEquipmentCategory:
                case -2001060: //ElectricalFixturesCategory:
                case -2008085:
                case -2008087:
                case -2001120: //LightingFixturesCategory:
                case -2008081:
                case -2008079:
                    GetIfcElectricalDomain(item, FAMILYTYPE);
                    break;
                case -2000947:
                    // Mapped to a handrail without looking at the name.
                    item.IfcProductType = "IfcRailingType";
                    item.IfcPredefinedEnum = "HANDRAIL";
                    break;
                case -2001350: //SpecialityEquipmentCategory:
                    GetIFCFurnitureEnum(item);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Walks an ordered chain of substring tests on the upper-cased name; the first test that
        /// passes sets both fields and the rest are skipped. String.Contains is ordinal and matches
        /// anywhere, so short keys such as TV or UPS also hit inside longer words. Returns true
        /// when a product type was set.
        /// </summary>
        private bool GetIfcElectricalDomain(CodeStructure item, string NAME)
        {
            if (string.IsNullOrEmpty(NAME))
            {
                // An empty name returns false without touching the item, unlike the no-match case,
                // which clears it.
                return false;
            }
            // Clearing first means a name with no matching rule leaves both fields empty and the
            // method returns false, even if the item had values before.
            item.IfcProductType = string.Empty;
            item.IfcPredefinedEnum = string.Empty;
            if (NAME.Contains("SPOT") || NAME.Contains("DOWNLIGHT"))
            {
                item.IfcProductType = "IfcLightFixtureType";
                item.IfcPredefinedEnum = "POINTSOURCE";
            }
            else if (NAME.Contains("ASPIRASJON") && NAME.Contains("SENTRAL"))
            {
                // This test, which needs both ASPIRASJON and SENTRAL, runs before the broader
                // SENTRAL test. So ASPIRASJONSSENTRAL gives CONTROLPANEL, while FORDELINGSSENTRAL
                // reaches DISTRIBUTIONBOARD.
                item.IfcProductType = "IfcUnitaryControlElementType";
                item.IfcPredefinedEnum = "CONTROLPANEL";
            }
            else if (NAME.Contains("KNX") || NAME.Contains("DALI"))
            {
                item.IfcProductType = "IfcControllerType";
                item.IfcPredefinedEnum = "PROGRAMMABLE";
            }
            else if (NAME.Contains("FORDELING") || NAME.Contains("SENTRAL") || NAME.Contains("RACK") || NAME.Contains("SKAP"))
            {
                item.IfcProductType = "IfcElectricDistributionBoardType";
                item.IfcPredefinedEnum = "DISTRIBUTIONBOARD";
            }
            else if (NAME.Contains("ALARM") || (NAME.Contains("OPTISK") && !(NAME.Contains("DETEKTOR") || NAME.Contains("FØLER") || NAME.Contains("SENSOR"))))
            {
                // Any name containing ALARM lands here, as does OPTISK without DETEKTOR, FØLER or
                // SENSOR. The next test takes OPTISK names that do carry one of those words and
                // gives them SIREN.
                item.IfcProductType = "IfcAlarmType";
                item.IfcPredefinedEnum = "LIGHT";
            }
            else if (NAME.Contains("ALARM") || NAME.Contains("OPTISK"))
            {
                item.IfcProductType = "IfcAlarmType";
                item.IfcPredefinedEnum = "SIREN";
            }
            else if (NAME.Contains("KORTLESER") || NAME.Contains("KODE"))
            {
                item.IfcProductType = "IfcSwitchingDeviceType";
                item.IfcPredefinedEnum = "KEYPAD";
            }
            else if (NAME.Contains("DIMMER"))
            {
                item.IfcProductType = "IfcSwitchingDeviceType";
                item.IfcPredefinedEnum = "DIMMERSWITCH";
            }
            else if (NAME.Contains("NØDSTOPP"))
            {
                item.IfcProductType = "IfcSwitchingDeviceType";
                item.IfcPredefinedEnum = "EMERGENCYSTOP";
            }
            else if (NAME.Contains("JORD") && NAME.Contains("BRYTER"))
            {
                // JORD together with BRYTER is tested before the plain BRYTER or KNAPP rule, so
                // JORDBRYTER becomes EARTHINGSWITCH rather than a generic switching device.
                item.IfcProductType = "IfcProtectiveDeviceType";
                item.IfcPredefinedEnum = "EARTHINGSWITCH";
            }
            else if (NAME.Contains("BRYTER") || NAME.Contains("KNAPP"))
            {
                item.IfcProductType = "IfcSwitchingDeviceType";
                item.IfcPredefinedEnum = "NOTDEFINED";
            }
            else if (NAME.Contains("GASS") && (NAME.Contains("DETEKTOR") || NAME.Contains("FØLER") || NAME.Contains("SENSOR")))
            {
                // Gas, smoke, heat, flame and movement sensors each need a detector word
                // (DETEKTOR, FØLER or SENSOR) alongside the medium word. IONISK alone is enough
                // for a generic sensor.
                item.IfcProductType = "IfcSensorType";
                item.IfcPredefinedEnum = "GASSENSOR";
            }
            else if (NAME.Contains("RØYK") && (NAME.Contains("DETEKTOR") || NAME.Contains("FØLER") || NAME.Contains("SENSOR")))
            {
                item.IfcProductType = "IfcSensorType";
                item.IfcPredefinedEnum = "SMOKESENSOR";
            }
            else if (NAME.Contains("IONISK"))
            {
                item.IfcProductType = "IfcSensorType";
                item.IfcPredefinedEnum = "NOTDEFINED";
            }
            else if (NAME.Contains("VARME") && (NAME.Contains("DETEKTOR") || NAME.Contains("FØLER") || NAME.Contains("SENSOR")))
            {
                item.IfcProductType = "IfcSensorType";
                item.IfcPredefinedEnum = "HEATSENSOR";
            }
            else if (NAME.Contains("FLAMME") && (NAME.Contains("DETEKTOR") || NAME.Contains("FØLER") || NAME.Contains("SENSOR")))
            {
                item.IfcProductType = "IfcSensorType";
                item.IfcPredefinedEnum = "FIRESENSOR";
            }
            else if (NAME.Contains("OPTISK"))
            {
                item.IfcProductType = "IfcSensorType";
                item.IfcPredefinedEnum = "NOTDEFINED";
            }
            else if (NAME.Contains("ASPIRASJON"))
            {
                item.IfcProductType = "IfcSensorType";
                item.IfcPredefinedEnum = "NOTDEFINED";
            }
            else if (NAME.Contains("BEVEGELSE") && (NAME.Contains("DETEKTOR") || NAME.Contains("FØLER") || NAME.Contains("SENSOR")))
            {
                item.IfcProductType = "IfcSensorType";
                item.IfcPredefinedEnum = "MOVEMENTSENSOR";
            }
            else if (NAME.Contains("TELEFON"))
            {
                item.IfcProductType = "IfcAudioVisualApplianceType";
                item.IfcPredefinedEnum = "TELEPHONE";
            }
            else if (NAME.Contains("UPS"))
            {
                item.IfcProductType = "IfcElectricFlowStorageDeviceType";
                item.IfcPredefinedEnum = "UPS";
            }
            else if (NAME.Contains("HØYTTALER") || NAME.Contains("SPEAKER"))
            {
                item.IfcProductType = "IfcAudioVisualApplianceType";
                item.IfcPredefinedEnum = "SPEAKER";
            }
            else if (NAME.Contains("KAMERA"))
            {
                item.IfcProductType = "IfcAudioVisualApplianceType";
                item.IfcPredefinedEnum = "CAMERA";
            }
            else if (NAME.Contains("UTTAK") && NAME.Contains("DATA"))
            {
                // DATA with UTTAK is tested before the plain UTTAK rule, so DATAUTTAK gives
                // DATAOUTLET. STIKKONTAKT has no DATA and ends as POWEROUTLET.
                item.IfcProductType = "IfcOutletType";
                item.IfcPredefinedEnum = "DATAOUTLET";
            }
            else if (NAME.Contains("SPREDENETT"))
            {
                item.IfcProductType = "IfcOutletType";
                item.IfcPredefinedEnum = "DATAOUTLET";
            }
            else if(NAME.Contains("STIKK") || NAME.Contains("KONTAKT") || NAME.Contains("UTTAK"))
            {
                item.IfcProductType = "IfcOutletType";
                item.IfcPredefinedEnum = "POWEROUTLET";
            }
            else if (NAME.Contains("BATTERI") && (NAME.Contains("LEDE") || NAME.Contains("MARKERING") || NAME.Contains("NØD")))
            {
                // Battery-backed lights and plain exit, marking or emergency lights end in the
                // same SECURITYLIGHTING value.
                item.IfcProductType = "IfcLightFixtureType";
                item.IfcPredefinedEnum = "SECURITYLIGHTING";
            }
            else if (NAME.Contains("LEDE") || NAME.Contains("MARKERING") || NAME.Contains("NØD"))
            {
                item.IfcProductType = "IfcLightFixtureType";
                item.IfcPredefinedEnum = "SECURITYLIGHTING";
            }
            else if (NAME.Contains("KONTROLLER"))
            {
                item.IfcProductType = "IfcUnitaryControlElementType";
                item.IfcPredefinedEnum = "NOTDEFINED";
            }
            else if (NAME.Contains("MANUELL") && NAME.Contains("MELDER"))
            {
                item.IfcProductType = "IfcAlarmType";
                item.IfcPredefinedEnum = "MANUALPULLBOX";
            }
            else if (NAME.Contains("BRANNMANN"))
            {
                item.IfcProductType = "IfcUnitaryControlElementType";
                item.IfcPredefinedEnum = "ALARMPANEL";
            }
            else if (NAME.Contains("STRØMSKINNE"))
            {
                item.IfcProductType = "IfcCableSegmentType";
                item.IfcPredefinedEnum = "BUSBARSEGMENT";
            }
            else if (NAME.Contains("SKINNE"))
            {
                item.IfcProductType = "IfcCableSegmentType";
                item.IfcPredefinedEnum = "BUSBARSEGMENT";
            }
            else if (NAME.Contains("SKINNE") && NAME.Contains("HØY"))
            {
                item.IfcProductType = "IfcCableSegmentType";
                item.IfcPredefinedEnum = "BUSBARSEGMENT";
            }
            else if (NAME.Contains("SKINNE") && NAME.Contains("LAV"))
            {
                item.IfcProductType = "IfcCableSegmentType";
                item.IfcPredefinedEnum = "BUSBARSEGMENT";
            }
            else if (NAME.Contains("KANAL") && NAME.Contains("SENGEROM"))
            {
                // Channel, installation, GRENSTAV and floor box names all map to a cable carrier
                // segment with no predefined kind.
                item.IfcProductType = "IfcCableCarrierSegmentType";
                item.IfcPredefinedEnum = "NOTDEFINED";
            }
            else if (NAME.Contains("INSTALLASJON"))
            {
                item.IfcProductType = "IfcCableCarrierSegmentType";
                item.IfcPredefinedEnum = "NOTDEFINED";
            }
            else if (NAME.Contains("GRENSTAV"))
            {
                item.IfcProductType = "IfcCableCarrierSegmentType";
                item.IfcPredefinedEnum = "NOTDEFINED";
            }
            else if (NAME.Contains("GULVBOKS"))
            {
                item.IfcProductType = "IfcCableCarrierSegmentType";
                item.IfcPredefinedEnum = "NOTDEFINED";
            }
            else if (NAME.Contains("UTV") && (NAME.Contains("TEMPE") || NAME.Contains("TERMOMETER")))
            {
                item.IfcProductType = "IfcSensorType";
                item.IfcPredefinedEnum = "TEMPERATURESENSOR";
            }
            else if (NAME.Contains("TEMPE") || NAME.Contains("TERMOMETER"))
            {
                item.IfcProductType = "IfcSensorType";
                item.IfcPredefinedEnum = "TEMPERATURESENSOR";
            }
            else if (NAME.Contains("VIFTE"))
            {
                item.IfcProductType = "IfcFanType";
                item.IfcPredefinedEnum = "NOTDEFINED";
            }
            else if (NAME.Contains("MOTOR"))
            {
                item.IfcProductType = "IfcElectricMotorType";
                item.IfcPredefinedEnum = "NOTDEFINED";
            }
            else if (NAME.Contains("TV"))
            {
                // TV is a two-letter substring, so any earlier rule that matches the same name
                // takes precedence over it.
                item.IfcProductType = "IfcAudioVisualApplianceType";
                item.IfcPredefinedEnum = "DISPLAY";
            }
            else if (NAME.Contains("SOLCELLE") || NAME.Contains("SOLAR"))
            {
                item.IfcProductType = "IfcSolarDeviceType";
                item.IfcPredefinedEnum = "SOLARPANEL";
            }
            else if (NAME.Contains("KABELBRO"))
            {
                item.IfcProductType = "IfcCableCarrierSegmentType";
                item.IfcPredefinedEnum = "CABLELADDERSEGMENT";
            }
            else if (NAME.Contains("LYNVERN") || NAME.Contains("LYNAV"))
            {
                item.IfcProductType = "IfcProtectiveDeviceType";
                item.IfcPredefinedEnum = "NOTDEFINED";
            }
            // Success is judged from the product type cleared at the start, so the result reflects
            // only this call.
            return !string.IsNullOrEmpty(item.IfcProductType);
        }

        /// <summary>
        /// Tries the fire-suppression, electric-appliance, furniture and sanitary rules in that
        /// order and stops at the first that reports success. The order decides overlaps: BRANNSKAP
        /// becomes a hose reel rather than a SKAP shelf, and VASKEMASKIN a washing machine rather
        /// than a VASK basin.
        /// </summary>
        private void GetIFCFurnitureEnum(CodeStructure item)
        {
            // Upper-cased again from the item, because the category cases reach this method with
            // only the item.
            string FAMILYTYPE = item.FamilyAndType.ToUpper();
            if (GetIfcFireSuppressionTerminalType(item, FAMILYTYPE))
            {
                return;
            }
            if (GetIfcElectricalApplianceType(item, FAMILYTYPE))
            {
                return;
            }
            if (GetIfcFurnitureType(item, FAMILYTYPE))
            {
                return;
            }
            if (GetIfcSanitaryTerminalType(item, FAMILYTYPE))
            {
                // When no helper reports success, none of them has written to the item.
                return;
            }
        }

        /// <summary>
        /// The branch chain sets only the enum, and the product type is then derived from it. The
        /// first keyword group that matches wins, so a name matching both SERVANT and SINK becomes
        /// WASHHANDBASIN.
        /// </summary>
        private bool GetIfcSanitaryTerminalType(CodeStructure item, string FAMILYTYPE)
        {
            if (CodeTrackerUtils.MatchName(new List<string> { "WC", "TOALETT", "TOILET", "LAVATORY" }, FAMILYTYPE, ""))
            {
                item.IfcPredefinedEnum = "TOILETPAN";
            }
            else if (CodeTrackerUtils.MatchName(new List<string> { "URINAL" }, FAMILYTYPE, ""))
            {
                item.IfcPredefinedEnum = "URINAL";
            }
            else if (CodeTrackerUtils.MatchName(new List<string> { "SERVANT", "VASK" }, FAMILYTYPE, ""))
            {
                item.IfcPredefinedEnum = "WASHHANDBASIN";
            }
            else if (CodeTrackerUtils.MatchName(new List<string> { "KAR", "SINK" }, FAMILYTYPE, ""))
            {
                item.IfcPredefinedEnum = "SINK";
            }
            else if (CodeTrackerUtils.MatchName(new List<string> { "DUSJ", "KABINETT", "SHOWER" }, FAMILYTYPE, ""))
            {
                item.IfcPredefinedEnum = "SHOWER";
            }
            if (!String.IsNullOrEmpty(item.IfcPredefinedEnum))
            {
                item.IfcProductType = "IfcSanitaryTerminalType";
            }
            return !String.IsNullOrEmpty(item.IfcPredefinedEnum);
        }

        /// <summary>
        /// KJØL and FRYS are tested against each other. A name with only one of them is a
        /// refrigerator or a freezer. A name with both skips those two tests and becomes
        /// FRIDGE_FREEZER only through the KOMBISKAP check.
        /// </summary>
        private bool GetIfcElectricalApplianceType(CodeStructure item, string FAMILYTYPE)
        {

            if (FAMILYTYPE.Contains("KJØL") && !FAMILYTYPE.Contains("FRYS"))
            {
                item.IfcPredefinedEnum = "REFRIGERATOR";
            }
            else if (!FAMILYTYPE.Contains("KJØL") && FAMILYTYPE.Contains("FRYS"))
            {
                item.IfcPredefinedEnum = "FREEZER";
            }
            else if (CodeTrackerUtils.MatchName(new List<string> { "KOMBISKAP" }, FAMILYTYPE, ""))
            {
                item.IfcPredefinedEnum = "FRIDGE_FREEZER";
            }
            else if (CodeTrackerUtils.MatchName(new List<string> { "TØRKESKAP", "VARMESKAP", "TØRKETROMMEL" }, FAMILYTYPE, ""))
            {
                // Drying cabinets, heating cabinets and tumble dryers all share the TUMBLEDRYER
                // value.
                item.IfcPredefinedEnum = "TUMBLEDRYER";
            }
            else if (FAMILYTYPE.Contains("VASKEMASKIN"))
            {
                item.IfcPredefinedEnum = "WASHINGMACHINE";
            }
            else if (FAMILYTYPE.Contains("OPPVASKMASKIN"))
            {
                item.IfcPredefinedEnum = "DISHWASHER";
            }
            else if (FAMILYTYPE.Contains("PLATETOPP") || FAMILYTYPE.Contains("KOMFYR"))
            {
                item.IfcPredefinedEnum = "ELECTRICCOOKER";
            }
            if (!String.IsNullOrEmpty(item.IfcPredefinedEnum))
            {
                item.IfcProductType = "IfcElectricApplianceType";
            }
            return !String.IsNullOrEmpty(item.IfcPredefinedEnum);
        }

        /// <summary>
        /// Checks beds, chairs, storage, sofas, tables and desks in that order, and a name that
        /// hits several groups takes the first. All storage words, including SKUFF and GARDEROBE,
        /// map to SHELF.
        /// </summary>
        private bool GetIfcFurnitureType(CodeStructure item, string FAMILYTYPE)
        {
            if (CodeTrackerUtils.MatchName(new List<string> { "BED", "SENG" }, FAMILYTYPE, ""))
            {
                item.IfcPredefinedEnum = "BED";
            }
            else if (CodeTrackerUtils.MatchName(new List<string> { "STOL", "CHAIR", "STOOL" }, FAMILYTYPE, ""))
            {
                item.IfcPredefinedEnum = "CHAIR";
            }
            else if (CodeTrackerUtils.MatchName(new List<string> { "SKAP", "REOL", "HYLLE", "SHELF", "SKAB", "SKUFF", "RACK", "GARDEROBE", "KJØKKENMODUL", "STORAGE" }, FAMILYTYPE, ""))
            {
                item.IfcPredefinedEnum = "SHELF";
            }
            else if (CodeTrackerUtils.MatchName(new List<string> { "SOFA", "SITTEBENK", "BENCH" }, FAMILYTYPE, ""))
            {
                item.IfcPredefinedEnum = "SOFA";
            }
            else if (CodeTrackerUtils.MatchName(new List<string> { "BORD", "TABLE", "PLATE", "DESK" }, FAMILYTYPE, "") && !FAMILYTYPE.Contains("SKRIVEBORD"))
            {
                // SKRIVEBORD contains BORD, so the table test excludes it explicitly. That lets
                // SKRIVEBORD reach the DESK branch below, alongside KONTORPULT and SKRANKE.
                item.IfcPredefinedEnum = "TABLE";
            }
            else if (CodeTrackerUtils.MatchName(new List<string> { "SKRIVEBORD", "KONTORPULT", "SKRANKE" }, FAMILYTYPE, ""))
            {
                item.IfcPredefinedEnum = "DESK";
            }
            if (!String.IsNullOrEmpty(item.IfcPredefinedEnum))
            {
                item.IfcProductType = "IfcFurnitureType";
            }
            return !String.IsNullOrEmpty(item.IfcPredefinedEnum);
        }

        /// <summary>
        /// Returns true only from the two hose-reel branches, which set both fields; any other name
        /// returns false.
        /// </summary>
        private bool GetIfcFireSuppressionTerminalType(CodeStructure item, string FAMILYTYPE)
        {
            if (FAMILYTYPE.Contains("BRANN") && FAMILYTYPE.Contains("SKAP"))
            {
                item.IfcPredefinedEnum = "HOSEREEL";
                item.IfcProductType = "IfcFireSuppressionTerminalType";
                return true;
            }
            else if (FAMILYTYPE.Contains("SLANGE") && FAMILYTYPE.Contains("SKAP"))
            {
                item.IfcPredefinedEnum = "HOSEREEL";
                item.IfcProductType = "IfcFireSuppressionTerminalType";
                return true;
            }
            if (!String.IsNullOrEmpty(item.IfcPredefinedEnum))
            {
                item.IfcProductType = "IfcFireSuppressionTerminalType";
            }
            return false;
        }

        /// <summary>
        /// Fills items from RLOM.csv and returns whether the file was read to the end. items is a
        /// new list in every case, even when the file is missing.
        /// </summary>
        private bool LoadRLOM(out List<IFCMapItem> items)
        {
            string rlom_file = GetRLOMPath();
            items = new();
            if (!File.Exists(rlom_file))
            {
                return false;
            }
            // The code page chosen in the constructor decides how non-ASCII letters such as Ø in
            // the file are decoded.
            Encoding encoding = Encoding.GetEncoding(Codepage);
            // Semicolon is the separator. TextFieldParser honours quoted fields by default, so a
            // quoted value may itself contain a semicolon.
            Char delimiter = ';';
            string delimiterStr = delimiter.ToString();
            using TextFieldParser textFieldReader = new(rlom_file, encoding)
            {
                TextFieldType = FieldType.Delimited,
                Delimiters = new[] { delimiterStr }
            };
            try
            {
                while (!textFieldReader.EndOfData)
                {
                    // A row that throws while being read or mapped is dropped, and reading
                    // continues with the next row.
                    try
                    {
                        string[] codeFileFields = textFieldReader.ReadFields();
                        if (codeFileFields.Count() < 2)  //csv er ikke riktig formatert
                        {
                            continue;
                        }
                        if (codeFileFields[0].StartsWith("#"))  //lagt til for å tillate kommentaer ved å bruke # som komemntartegn i rlom.csv
                        {
                            continue;
                        }
                        if (codeFileFields.Count() < 3) // ikke flere parameter
                        {
                            continue;
                        }
                        if (String.IsNullOrEmpty(codeFileFields[2]))
                        {
                            continue;
                        }
                        // Example: the row A;B;IfcWallType becomes Component A, System B and
                        // IFCType IfcWallType, while A;B; is skipped because its third field is
                        // empty.
                        var item = new IFCMapItem
                        {
                            Component = codeFileFields[0],
                            System = codeFileFields[1],
                            IFCType = codeFileFields[2]
                        };
                        items.Add(item);
                    }
                    catch { }
                }
            }
            catch
            {
                // Rows added before the failure stay in items, and the constructor still builds
                // its lookups from them.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Depends only on the current user's documents folder, not on Doc, and nothing here
        /// creates the folder.
        /// </summary>
        private string GetRLOMPath()
        {
            // The file is looked up per user at My Documents\ObvoLia\RLOM.csv, not next to the
            // project.
            string documents = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            string folder = Path.Combine(documents, "ObvoLia");
            return Path.Combine(folder, "RLOM.csv");
        }

        /// <summary>
        /// Reads an integer global parameter by name and accepts it only if it is the code page of
        /// an encoding listed by Encoding.GetEncodings. On every false return the constructor keeps
        /// its default of 1252.
        /// </summary>
        private bool GetCodePage(string name, out int value)
        {
            value = 0;
            ElementId id = GlobalParametersManager.FindByName(Doc, name);
            // An absent parameter is reported as InvalidElementId; null is checked as well.
            if (id == null || id == ElementId.InvalidElementId)
            {
                return false;
            }
            // The as-cast yields null when the parameter holds a different value type, such as
            // text or a double, and that case is rejected just below.
            IntegerParameterValue pValue = (Doc.GetElement(id) as GlobalParameter).GetValue() as IntegerParameterValue;
            if (pValue == null)
            {
                return false;
            }
            value = pValue.Value;
            // The parameter's number is compared with the CodePage of each listed encoding. A
            // number not in that list returns false, although value has already been assigned
            // through the out parameter.
            if (!System.Text.Encoding.GetEncodings().Select(x => x.GetEncoding()).ToList().Select(x=>x.CodePage).ToList().Contains(value))
            {
                return false;
            }
            return true;
        }
    }
}
