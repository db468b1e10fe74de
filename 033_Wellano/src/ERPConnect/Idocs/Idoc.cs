using System;
using System.Collections.Generic;

namespace ERPConnect.Idocs
{
	/// <summary>
	/// An IDoc of a basic type and extension, with its segment tree as the dictionary describes it.
	/// </summary>
	public class Idoc
	{
		private readonly Dictionary<string, IdocSegment> segmentTemplates = new Dictionary<string, IdocSegment>();

		public Idoc(string idocType, string enhancement)
		{
			IDOCTYP = idocType;
			CIMTYP = enhancement;
		}

		public string IDOCTYP { get; set; }

		public string CIMTYP { get; set; }

		public R3Connection Connection { get; set; }

		public string MANDT { get; set; }

		public string Description { get; set; }

		public IList<IdocSegment> Segments { get; } = new List<IdocSegment>();

		/// <summary>
		/// Keeps a segment as the template that <see cref="CreateSegment"/> copies.
		/// </summary>
		internal void StoreSegmentForFurtherUse(IdocSegment segment) => this.segmentTemplates[segment.SegmentName.Trim()] = segment;

		/// <summary>A new segment of the type with that name, with its fields and empty children.</summary>
		public IdocSegment CreateSegment(string segmentName)
		{
			if (!this.segmentTemplates.TryGetValue((segmentName ?? string.Empty).Trim(), out var template))
			{
				throw new ERPException("Segment '" + segmentName + "' is not part of IDoc type " + IDOCTYP);
			}

			return template.Clone();
		}
	}

	/// <summary>
	/// A segment of an IDoc: its type, occurrence limit, fields and child segments.
	/// </summary>
	public class IdocSegment
	{
		public string SegmentName { get; set; } = string.Empty;

		public string SegmentType { get; set; } = string.Empty;

		public string Description { get; set; } = string.Empty;

		public int MaxOccur { get; set; }

		public IdocSegmentFieldCollection Fields { get; } = new IdocSegmentFieldCollection();

		public IList<IdocSegment> ChildSegments { get; } = new List<IdocSegment>();

		/// <summary>A copy with copies of the fields and child segments.</summary>
		public IdocSegment Clone()
		{
			var copy = new IdocSegment { SegmentName = SegmentName, SegmentType = SegmentType, Description = Description, MaxOccur = MaxOccur };
			foreach (var field in Fields)
			{
				copy.Fields.Add(field.FieldName, field.Description, field.ExtLength, field.Offset, field.DataType, field.FieldValue);
			}

			foreach (var child in ChildSegments)
			{
				copy.ChildSegments.Add(child.Clone());
			}

			return copy;
		}
	}

	public class IdocSegmentField
	{
		public string FieldName { get; set; }

		public string Description { get; set; }

		public int ExtLength { get; set; }

		/// <summary>Offset of the field in the segment's data.</summary>
		public int Offset { get; set; }

		public string DataType { get; set; }

		public string FieldValue { get; set; }
	}

	public class IdocSegmentFieldCollection : List<IdocSegmentField>
	{
		public IdocSegmentField Add(string fieldName, string description, int extLength, int offset, string dataType, string fieldValue)
		{
			var field = new IdocSegmentField { FieldName = fieldName, Description = description, ExtLength = extLength, Offset = offset, DataType = dataType, FieldValue = fieldValue };
			Add(field);
			return field;
		}
	}
}
