using System;

namespace BC_Sound
{
	/// <summary>
	/// Keeps the PLAY_SOUND setting of MelneVan.xml. The scanner's own success beep is set in
	/// FrmScanMain.InitReader.
	/// </summary>
	public class BcSound : IDisposable
	{
		private bool FPlaySound = true;

		public void ConfigSound(bool pPlaySound)
		{
			FPlaySound = pPlaySound;
		}

		/// <summary>
		/// The class holds no sound resource, so there is nothing to release.
		/// </summary>
		public void Dispose()
		{
		}
	}
}
