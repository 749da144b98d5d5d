namespace AlnoLio
{
	/// <summary>
	/// processes a javascript function based on a bwspec
	/// </summary>
	public class BWJScriptProtocolHandler : BWProtocolHandler
	{
		public bool process(BWCtrl c, BWMethod mth, params object[] args)
		{
			// Host is ignored; a non-bool result, including null, counts as success.
			object r = c.Session.EventProcessor.processScriptFunc(c, mth.Name, args);
			if( r is bool )
				return (bool) r;
			else
				return true;
		}   
    }
}
