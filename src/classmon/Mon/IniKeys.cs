namespace classmon.Mon
{
	public enum Etype
	{
		BOOL=0,
		INT,
		STRING,
		COMMENT,
	}

	
	
	public enum En
	{
		server_ip=0,
		web_port,

		teacher_name,
		classroom,

		student_name,
		student_id,
		email,
		pass,
		multihost,

		username,
		manual_host,
		zipsize,
        year,

        /// <summary>
        /// last equals the number of keys before it, so adding a key before it shifts this value.
        /// </summary>
        last,
		
	}


}
