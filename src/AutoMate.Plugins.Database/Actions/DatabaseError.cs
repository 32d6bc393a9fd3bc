/*
 * Maps database failure kinds to fixed numeric error codes. Every member sets its value
 * explicitly, so declaration order does not affect them.
 */
namespace AutoMate.Plugins.Database.Actions
{
	public enum DatabaseError
	{
		QueryNotSupported = 18999,
		ConnectionFailed = 20129,
		OperationCancelled = 20160,
		COMNotInitialized = 20128,
		SQLStatmentFailed = 20130,
		QueryTimeOut = 20126,
		CannotAccess = 20136,
		DatasetNull = 20131,
		AuthFailed = 20139,
		CommandError = 20140,
		TableNotExist = 20141,
		ResourceLimit = 20142,
		TableInUse = 20143,
		PermissionDenied = 20144,
		/// <summary>
		/// MaxSession and ResourceLimit share the value 20142, so the two are equal once cast to
		/// int.
		/// </summary>
		MaxSession = 20142,
		Bufferfull = 20146,
		UpdateCausedError = 20147,
		DescryptionFail = 20011,
		VariableNotExist = 20001,
		FetchingError = 20305,
		SessionNotFound = 27218,
		
	}
}
