/*
 * Extension helpers that prefix a message with the task's owner and send it to the matching debug
 * log level.
 */
using BehaviorDesigner.Runtime.Tasks;
using Core;

namespace GameCode.AI.Tasks
{
	public static class BehaviorTaskUtility
	{
		/// <summary>
		/// Unlike the other two, this one tags the log with the action itself rather than its
		/// owner.
		/// </summary>
		public static void Error(this Action action, object msg) => Dbg.ErrorT(action, $"{action.Owner}: {msg}");
		public static void Warning(this Action action, object msg) => Dbg.WarningT(action.Owner,$"{action.Owner}: {msg}");
		public static void Log(this Action action, object msg) => Dbg.LogT(action.Owner,$"{action.Owner}: {msg}");
	}
}
