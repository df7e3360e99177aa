/*
 * Pairs a label with a CallbackPropertyDelegate and the sender and parameter objects kept for it;
 * ToString yields the label, which the only constructor sets.
 */
namespace cysafen
{
	public class CallbackProperty
	{
		public CallbackPropertyDelegate callback;
		public object sender;
		public object callbackparams;
		public string Text = "Click here";

		public CallbackProperty(string t, CallbackPropertyDelegate c, object s, object p)
		{
			Text = t;
			callback = c;
			sender = s;
			callbackparams = p;
		}

		public override string ToString()
		{
			return Text;
		}
	}
}
