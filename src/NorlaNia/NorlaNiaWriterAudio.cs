using Fungus;

namespace NorlaNia
{
	/// <summary>
	/// Writer audio that makes no sound per glyph and keeps the base class's end handling.
	/// </summary>
	public class NorlaNiaWriterAudio : WriterAudio, IWriterListener
	{
		public override void OnGlyph()
		{
		}

		public override void OnEnd(bool stopAudio)
		{
			base.OnEnd(stopAudio);
		}
	}
}
