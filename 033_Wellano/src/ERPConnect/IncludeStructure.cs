namespace ERPConnect{
	public sealed class IncludeStructure
	{
		private readonly int firstElementIndex;
		private readonly string structureName;
		private int elementsCount;
		private int alignment;

		/// <summary>
		/// ElementsCount stays 0 until ListIncludes sets it. Until then, LastElementIndex equals
		/// FirstElementIndex - 1.
		/// </summary>
		internal IncludeStructure(int firstElementIndex, string structureName)
		{
			this.firstElementIndex = firstElementIndex;
			this.structureName = structureName;
		}

		/// <summary>
		/// Creates a new instance of the <see cref="IncludeStructure"/> class describing a partial include.
		/// An example usage of such a partial include is the table BDCP2 containing an extra partial include
		/// with the FDAYST structure, whose only field is also present in BDCP.
		/// Therefore a partial include structure only has to describe how far
		/// it extends past the beginning of the structure it includes (including padding in this case).
		/// </summary>
		/// <param name="firstElementIndex">
		/// The index of the last element in the beginning of the structure that is also present in the include.
		/// </param>
		/// <param name="structureName">The name of the included structure.</param>
		/// <param name="elementsCount">The number of elements in the extended portion of the include.</param>
		public IncludeStructure(int firstElementIndex, string structureName, int elementsCount)
			: this(firstElementIndex, structureName)
		{
			// A partial include must extend by at least one element, so LastElementIndex is never
			// below FirstElementIndex here.
			if (elementsCount < 1) throw new System.ArgumentOutOfRangeException("elementsCount", "value must be greater than 0");
			this.elementsCount = elementsCount;
		}

		/// <summary>
		/// The index of the last element in the beginning of the structure that is also present in the include.
		/// </summary>
		public int FirstElementIndex
		{
			get { return firstElementIndex; }
		}

		/// <summary>
		/// Gets the name of the included structure.
		/// </summary>
		public string StructureName
		{
			get { return structureName; }
		}

		/// <summary>
		/// Gets the number of elements in the include.
		/// </summary>
		public int ElementsCount
		{
			get { return elementsCount; }
			// The setter is internal because it is only to be used from RfcStructureInfo.ListIncludes().
			internal set { elementsCount = value; }
		}

		/// <summary>
		/// The index of the last element in the end of the included structure
		/// that follows an extended portion of the include structure.
		/// </summary>
		public int LastElementIndex
		{
			// Example: FirstElementIndex 5 and ElementsCount 3 give 7. The checked context throws
			// OverflowException instead of wrapping near int.MaxValue.
			get { return checked(firstElementIndex + elementsCount - 1); }
		}

		/// <summary>
		/// Gets or sets the type information of the <see cref="RFCSTRUC"/> value that needs to be passed to ABAP in order to
		/// make it align the members of the include structure at the right offset in memory.
		/// </summary>
		internal int Alignment
		{
			get { return alignment; }
			set { alignment = value; }
		}
	}
}
