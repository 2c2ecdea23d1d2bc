namespace student.UI
{
	public enum En2
	{
		ignore_new,
		eye_candy,
        /// <summary>
        /// last follows the real keys and can act as their count.
        /// </summary>
        last ,
	}

	public enum Etype
	{
		/// <summary>
		/// BOOL is pinned to zero; the rest follow in order.
		/// </summary>
		BOOL=0,
		INT,
		STRING,
		COMMENT,
	}

}
