namespace Syromex.iTunes
{
	public class Settings : NodeItemsCollection
	{
		internal Settings(NodeContainer parent, Endian endian) : base(parent, "hohm", null, null, endian, 0)
		{
		}

		protected override IItem NewItem(NodeContainer parent)
		{
			return new Property(parent, this.endian);
		}

		/// <summary>
		/// 设置Source显示设置，对播放没有影响
		/// </summary>
		/// <param name="show">true表示显示，false表示隐藏</param>
		public void SetSourceVisiable(SourceType source, bool show)
		{
			// ShareLib's flag has the opposite meaning (a set low bit means visible), so the
			// requested value is flipped before writing.
			if (source == SourceType.ShareLib)
			{
				show = !show;
			}

			if (show)
			{
				// Clearing bit 0 marks the source visible and keeps its other bits, e.g. 0x03
				// becomes 0x02.
				base.nodeContainer.Header[(int)source] &= 0xfe;
			}
			else
			{
				base.nodeContainer.Header[(int)source] |= 0x01;
			}
		}

		public bool GetSourceVisiable(SourceType source)
		{
			// Reads the same bit that SetSourceVisiable writes, in the header byte indexed by the
			// enum value.
			bool rtn = (base.nodeContainer.Header[(int)source] & 0x01) == 0;

			if ((SourceType.ShareLib == source))
			{
				rtn = !rtn;
			}

			return rtn;
		}
	}
}
