/*
 * Raised for malformed structure, such as missing markers, directory loops or a wrong parent type.
 */
using System;

namespace JpgTool 
{
	public class JpgToolException : Exception
	{
		public JpgToolException(String message) : base(message) { }
	}
}
