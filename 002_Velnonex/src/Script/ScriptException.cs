/*
 * A plain Exception subclass whose only data is the message passed to its constructor.
 */
using System;

namespace Velnonex.Script
{
	/// <summary>
	/// 式の実行時エラーを表す。
	/// </summary>
	public class ScriptException : Exception
	{
		public ScriptException (string msg) : base (msg)
		{
		}
	}
}
