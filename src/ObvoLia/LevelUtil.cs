/*
 * Works out which Revit level an element belongs to and what name to report for it. FindAllLevels
 * builds the candidate list: every structural level, sorted from lowest to highest elevation. The
 * private helpers offer three routes to a name: text stored in a shared parameter on the element
 * and matched against that list, the level the element's own built-in parameters point to, or the
 * level nearest to a point's height. Whichever level a route picks, its name is swapped for the
 * text in its override parameter if GetNameOverride can read it.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Structure;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObvoLia
{
    public class LevelUtil
    {
        /// <summary>
        /// Read once when the class is first used, so it keeps the LevelAsOverride value held at
        /// that moment; the methods below read AppConfig.LevelAsOverride directly.
        /// </summary>
        public static readonly string TFMOverridesLevelParameter = AppConfig.LevelAsOverride;

        /// <summary>
        /// 查找结构标高
        /// </summary>
        /// <param name="document"></param>
        /// <returns></returns>
        public static List<Level> FindAllLevels(Document document)
        {
            ElementFilter filter = new ElementClassFilter(typeof(Level));
            FilteredElementCollector allLevels = new FilteredElementCollector(document);

            var levels = allLevels.WherePasses(filter).Cast<Level>().ToList();

            #region 过滤建筑标高

            // Drops levels whose structural flag is set to zero; a level without that parameter
            // stays in the list (see LevelIsStructure).
            levels = levels.Where(level => LevelIsStructure(level)).ToList();

            #endregion 过滤建筑标高

            #region 排序

            // Sorts ascending by Elevation, with ties broken by Id, so the order is repeatable for
            // levels at the same height.
            levels.Sort(new ElevationComparer());

            #endregion 排序

            return levels;
        }

        /// <summary>
        /// Returns true only when the element is non-null and GetStringValueSafe reports success;
        /// value starts as empty text and is otherwise whatever that call leaves.
        /// </summary>
        public static bool GetNameOverride(Element element, string parameterName, out string value)
        {
            value = string.Empty;
            if (element == null) return false;
            if (!SharedParameterFactory.GetStringValueSafe(element, parameterName, out value)) return false;
            return true;
        }

        #region 独立查询构件所在标高

        private static bool LevelIsStructure(Level level)
        {
            if (level == null) return false;
            var value = level.get_Parameter(BuiltInParameter.LEVEL_IS_STRUCTURAL);
            // A missing LEVEL_IS_STRUCTURAL parameter counts as structural, so such levels are
            // kept.
            if (value == null) return true;
            return value.AsInteger() != 0;
        }

        /// <summary>
        /// Prefers the closest level at or below the point, allowing 1e-5 for rounding, and falls
        /// back to the closest level above only when none is below. For example, with levels at 0,
        /// 3 and 6 and Z = 3.2 it picks 3; with Z = -1 it picks 0.
        /// </summary>
        private static bool TryGetFromZAboveLevel(List<Level> levels, XYZ point, out string levelName)
        {
            var filteredLevels = levels.Where(level => level.ProjectElevation <= point.Z + 1e-5);
            if (!filteredLevels.Any())
            {
                filteredLevels = levels.Where(level => level.ProjectElevation >= point.Z);
            }
            // The distance from (0, 0, elevation) to the point includes the point's X and Y, but
            // these are the same for every level, so the order matches the order by height gap.
            // First() throws if the list of levels is empty.
            var nearestLevel = filteredLevels.OrderBy(level => new XYZ(0, 0, level.ProjectElevation).DistanceTo(point)).First();
            levelName = nearestLevel.Name;
            if (GetNameOverride(nearestLevel, AppConfig.LevelAsOverride, out var v)) levelName = v;
            return !string.IsNullOrEmpty(levelName);
        }

        /// <summary>
        /// Picks the parameters to try based on the element's type and takes the first one that
        /// holds an ElementId resolving to a Level, so the order of Add calls sets priority. MEP
        /// curves fall back to ReferenceLevel only after those parameters fail.
        /// </summary>
        private static bool TryGetLevel(Element element, out Level level)
        {
            level = null;
            IList<BuiltInParameter> levelParameters = new List<BuiltInParameter>();
            Element component = element;
            //底部
            if (element is Wall)
            {
                levelParameters.Add(BuiltInParameter.WALL_BASE_CONSTRAINT);
            }
            else if (element is FamilyInstance)
            {
                // A nested family instance reads its level from the outer family that contains it;
                // the Level is still looked up in the element's own document.
                component = (element as FamilyInstance).SuperComponent;
                //该组件是个嵌套族整体
                if (component == null) component = element;
                levelParameters.Add(BuiltInParameter.STAIRS_BASE_LEVEL_PARAM);
                levelParameters.Add(BuiltInParameter.FAMILY_BASE_LEVEL_PARAM);
                levelParameters.Add(BuiltInParameter.INSTANCE_REFERENCE_LEVEL_PARAM);
            }
            else if (element is Truss) levelParameters.Add(BuiltInParameter.TRUSS_BUILDINGPAD);//桁架：支撑底部
            else if (element is Stairs || IsOtherStairsElement(element)) levelParameters.Add(BuiltInParameter.FAMILY_LEVEL_PARAM);//楼梯：图元所在标高
            else if (element is ExtrusionRoof) levelParameters.Add(BuiltInParameter.ROOF_BASE_LEVEL_PARAM);//有底屋顶
            foreach (var levelParameter in levelParameters)
            {
                var p = component.get_Parameter(levelParameter);
                if (p != null && p.StorageType == StorageType.ElementId)
                {
                    var id = p.AsElementId();
                    level = element.Document.GetElement(id) as Level;
                    if (level != null) return true;
                }
            }
            //MEP
            if (element is MEPCurve)
            {
                level = (element as MEPCurve).ReferenceLevel;
                if (level != null) return true;
            }

            return false;
        }

        /// <summary>
        /// 获取类别ID
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        private static ElementId CategoryId(Element element)
        {
            if (element == null) return ElementId.InvalidElementId;
            return element.Category.Id;
        }

        /// <summary>
        /// 判断是楼梯类别下的其他图元
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        private static bool IsOtherStairsElement(Element element)
        {
            // True only for elements in the Stairs category that are not Stairs, FamilyInstance or
            // DirectShape objects.
            if (CategoryId(element) != new ElementId(BuiltInCategory.OST_Stairs) ||
                element is Stairs ||
                (element is FamilyInstance || element is DirectShape))
                return false;
            return true;
        }

        /// <summary>
        /// 查找结构（建筑）标高
        /// </summary>
        /// <returns></returns>
        private static bool TryGetFromLevelAsElement(List<Level> levels, Element element, out string levelName)
        {
            // Uses HostedLevelName first and tries AsHostedLevel only if reading the first fails.
            if (!SharedParameterFactory.GetStringValueSafe(element, AppConfig.HostedLevelName, out levelName))
                SharedParameterFactory.GetStringValueSafe(element, AppConfig.AsHostedLevel, out levelName);
            if (string.IsNullOrEmpty(levelName)) return false;
            foreach (var level in levels)
            {
                // The match ignores case using current-culture rules, and the level's own spelling
                // replaces the stored text. If nothing matches, false is returned but levelName
                // still holds the raw parameter text.
                if (level.Name.Equals(levelName, StringComparison.CurrentCultureIgnoreCase))
                {
                    levelName = level.Name;
                    if (GetNameOverride(level, AppConfig.LevelAsOverride, out var v)) levelName = v;
                    return true;
                }
            }
            return false;
        }

        private static bool TryGetFromElementLevel(Element element, out string levelName)
        {
            levelName = string.Empty;
            // Same as TryGetLevel, but returns the level's name, or its override text, in place of
            // the Level object.
            if (TryGetLevel(element, out var level))
            {
                levelName = level.Name;
                if (GetNameOverride(level, AppConfig.LevelAsOverride, out var v)) levelName = v;
                return true;
            }
            return false;
        }

        #endregion 独立查询构件所在标高

        private class ElevationComparer : IComparer<Level>
        {
            public int Compare(Level x, Level y)
            {
                // Nulls sort before any level, and two nulls count as equal.
                if (x == null || y == null)
                {
                    if (x == y) return 0;
                    else if (x == null) return -1;
                    else return 1;
                }

                if (x.Id == y.Id) return 0;

                // Uses Elevation, not the ProjectElevation used in TryGetFromZAboveLevel.
                if (x.Elevation == y.Elevation)
                {
                    return x.Id > y.Id ? 1 : -1;
                }
                return x.Elevation > y.Elevation ? 1 : -1;
            }
        }
    }
}
