/*
 * Callback signature taking a sender plus one untyped parameter object.
 */
namespace cysafen
{
	public delegate void CallbackPropertyDelegate(object sender, object callbackparams);
}
