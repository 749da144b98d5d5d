namespace AlnoLio
{
	/// <summary>
	/// cjscript:// methods (IDoc.callScriptFunc, page scripts through ScriptObj): the function of
	/// that name in the sender's dialog scripts or the session's global script, as jscript://.
	/// </summary>
	public class BWCJScriptProtocolHandler : BWJScriptProtocolHandler
	{
	}
}
