/*
 * Holds default toast settings as public mutable fields; Clone gives an independent copy that can
 * be changed without affecting the source.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace st
{
	public sealed class StToastDefaults
	{
		//*****************************************************************************
		public StToastDefaults Clone()
		{
			// Every field is copied, and CopyPriorities gets a new HashSet, so adding or removing
			// priorities on the clone leaves this instance's set unchanged.
			return new StToastDefaults
			{
				Position = this.Position,
				TimeoutMs = this.TimeoutMs,
				MaxVisible = this.MaxVisible,
				Dedupe = this.Dedupe,
				ShowProgress = this.ShowProgress,
				PauseOnHover = this.PauseOnHover,
				CloseButton = this.CloseButton,
				CopyPriorities = new HashSet<StToastPriority>(this.CopyPriorities)
			};
		}

		//=============================================================================
		public StToastPosition Position = StToastPosition.BottomRight;
		public int TimeoutMs = 6000;
		public int MaxVisible = 6;
		public bool Dedupe = true;
		public bool ShowProgress = true;
		public bool PauseOnHover = true;
		public bool CloseButton = true;

		/// <summary>
		/// Starts with Danger as its only member.
		/// </summary>
		public HashSet<StToastPriority> CopyPriorities =
			new HashSet<StToastPriority> { StToastPriority.Danger };
	}
}
