namespace student.UI
{
	/// <summary>
	/// Members run in startup order; their numeric values follow that order.
	/// </summary>
	internal enum IPHASE
	{
		START,
        CRASH_CHECK,
        CRASH_REPORT,
		ASK_NAME,
		WAIT_NAME
        ,ASK_FACE,
        WAIT_FACE
		,START_CORE,
		ASK_CLASS,
		WAIT_CLASS,
		START_COMPLETE,
		RUNNING
	}
	
	public enum MonUrl
	{
		BlackBoard,
		LessonModule,
		LessonExercise,
		Browser,
		Notes,
		Discussion,
        Teacher 
	}
	
	
	
}
