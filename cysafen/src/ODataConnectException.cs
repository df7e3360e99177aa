/*
 * Defines an exception whose only state is the message it passes to Exception.
 */
using System;

namespace cysafen
{
	public class ODataConnectException : Exception {
		public ODataConnectException(string message)
			: base(message) { }
	}
}
