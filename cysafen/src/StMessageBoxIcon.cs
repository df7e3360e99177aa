using System;
using System.Windows.Forms;

namespace cysafen
	{
	// The icon of a Prompt or MessageAlert: a System.Windows.Forms.MessageBoxIcon value, handed
	// to MessageBox.Show as it is; (int) gives the number the web pages use (48 = exclamation).
	[Serializable]
	public struct StMessageBoxIcon : IEquatable<StMessageBoxIcon>
		{
		readonly MessageBoxIcon Value;
		public StMessageBoxIcon(MessageBoxIcon Value) { this.Value = Value; }

		public static readonly StMessageBoxIcon Asterisk = new StMessageBoxIcon(MessageBoxIcon.Asterisk);
		public static readonly StMessageBoxIcon Exclamation = new StMessageBoxIcon(MessageBoxIcon.Exclamation);
		public static readonly StMessageBoxIcon Hand = new StMessageBoxIcon(MessageBoxIcon.Hand);

		public static implicit operator MessageBoxIcon(StMessageBoxIcon i) { return i.Value; }
		public static implicit operator StMessageBoxIcon(MessageBoxIcon i) { return new StMessageBoxIcon(i); }
		public static explicit operator int(StMessageBoxIcon i) { return (int)i.Value; }
		public static bool operator ==(StMessageBoxIcon a, StMessageBoxIcon b) { return a.Value == b.Value; }
		public static bool operator !=(StMessageBoxIcon a, StMessageBoxIcon b) { return a.Value != b.Value; }
		public bool Equals(StMessageBoxIcon other) { return Value == other.Value; }
		public override bool Equals(object obj) { return obj is StMessageBoxIcon && Equals((StMessageBoxIcon)obj); }
		public override int GetHashCode() { return Value.GetHashCode(); }
		public override string ToString() { return Value.ToString(); }
		}
	}
