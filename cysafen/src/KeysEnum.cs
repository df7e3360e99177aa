using System;
using System.Windows.Forms;

namespace cysafen
	{
	// A menu command's accelerator key: the System.Windows.Forms.Keys value (key code plus the
	// Control/Alt/Shift modifier bits). It takes a Keys value as it is, so a form's ProcessCmdKey
	// keyData can be looked up directly.
	[Serializable]
	public struct KeysEnum : IEquatable<KeysEnum>
		{
		readonly Keys Value;
		public KeysEnum(Keys Value) { this.Value = Value; }

		public static readonly KeysEnum None = new KeysEnum(Keys.None);
		public static readonly KeysEnum Control = new KeysEnum(Keys.Control);
		public static readonly KeysEnum Alt = new KeysEnum(Keys.Alt);
		public static readonly KeysEnum Delete = new KeysEnum(Keys.Delete);
		public static readonly KeysEnum Left = new KeysEnum(Keys.Left);
		public static readonly KeysEnum Right = new KeysEnum(Keys.Right);
		public static readonly KeysEnum Up = new KeysEnum(Keys.Up);
		public static readonly KeysEnum Down = new KeysEnum(Keys.Down);

		public static implicit operator KeysEnum(Keys k) { return new KeysEnum(k); }
		public static implicit operator Keys(KeysEnum k) { return k.Value; }
		public static KeysEnum operator |(KeysEnum a, KeysEnum b) { return new KeysEnum(a.Value | b.Value); }
		public static KeysEnum operator &(KeysEnum a, KeysEnum b) { return new KeysEnum(a.Value & b.Value); }
		public static bool operator ==(KeysEnum a, KeysEnum b) { return a.Value == b.Value; }
		public static bool operator !=(KeysEnum a, KeysEnum b) { return a.Value != b.Value; }
		public bool Equals(KeysEnum other) { return Value == other.Value; }
		public override bool Equals(object obj) { return obj is KeysEnum && Equals((KeysEnum)obj); }
		public override int GetHashCode() { return Value.GetHashCode(); }
		public override string ToString() { return Value.ToString(); }
		}
	}
