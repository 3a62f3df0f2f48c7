// Stand-in of the Revit API (RevitAPI.dll), written for ObvoLia from its callers: plain and in memory.
using System;

namespace Autodesk.Revit.DB
{
	public class ElementId : IComparable<ElementId>, IEquatable<ElementId>
	{
		public static readonly ElementId InvalidElementId = new ElementId(-1L);

		public ElementId(long id) { Value = id; }
		public ElementId(int id) { Value = id; }
		public ElementId(BuiltInCategory category) { Value = (long)category; }
		public ElementId(BuiltInParameter parameter) { Value = (long)parameter; }

		public long Value { get; }
		public int IntegerValue => (int)Value;

		public int CompareTo(ElementId other) => Value.CompareTo(other?.Value ?? long.MinValue);
		public bool Equals(ElementId other) => !(other is null) && other.Value == Value;
		public override bool Equals(object obj) => Equals(obj as ElementId);
		public override int GetHashCode() => Value.GetHashCode();
		public override string ToString() => Value.ToString();

		public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);
		public static bool operator !=(ElementId a, ElementId b) => !(a == b);
		public static bool operator <(ElementId a, ElementId b) => a.Value < b.Value;
		public static bool operator >(ElementId a, ElementId b) => a.Value > b.Value;
	}

	public class ForgeTypeId : IEquatable<ForgeTypeId>
	{
		public ForgeTypeId() : this("") { }
		public ForgeTypeId(string typeId) { TypeId = typeId ?? ""; }
		public string TypeId { get; }
		public bool Empty() => TypeId.Length == 0;
		public bool Equals(ForgeTypeId other) => !(other is null) && other.TypeId == TypeId;
		public override bool Equals(object obj) => Equals(obj as ForgeTypeId);
		public override int GetHashCode() => TypeId.GetHashCode();
		public override string ToString() => TypeId;
		public static bool operator ==(ForgeTypeId a, ForgeTypeId b) => a is null ? b is null : a.Equals(b);
		public static bool operator !=(ForgeTypeId a, ForgeTypeId b) => !(a == b);
	}

	public static class SpecTypeId
	{
		public static ForgeTypeId Angle { get; } = new ForgeTypeId("autodesk.spec.aec:angle-2.0.0");
		public static ForgeTypeId Slope { get; } = new ForgeTypeId("autodesk.spec.aec:slope-2.0.0");
		public static ForgeTypeId Number { get; } = new ForgeTypeId("autodesk.spec.aec:number-2.0.0");
		public static ForgeTypeId Length { get; } = new ForgeTypeId("autodesk.spec.aec:length-2.0.0");
		public static class String
		{
			public static ForgeTypeId Text { get; } = new ForgeTypeId("autodesk.spec:spec.string-2.0.0");
		}
		public static class Boolean
		{
			public static ForgeTypeId YesNo { get; } = new ForgeTypeId("autodesk.spec:spec.bool-1.0.0");
		}
		public static class Int
		{
			public static ForgeTypeId Integer { get; } = new ForgeTypeId("autodesk.spec:spec.int64-2.0.0");
		}
	}

	public static class GroupTypeId
	{
		public static ForgeTypeId Ifc { get; } = new ForgeTypeId("autodesk.parameter.group:ifc-1.0.0");
	}
}
