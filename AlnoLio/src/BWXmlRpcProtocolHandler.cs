namespace AlnoLio
{
    /// <summary>
    /// Description of XmlRpcProtocolHandler.
    /// </summary>
    public class BWXmlRpcProtocolHandler : BWProtocolHandler
    {
        public bool process(BWCtrl c, BWMethod mth, params object[] args)
        {
            // Explicit args replace the parsed method args entirely; none given selects ArgsArray.
            BWCmdEntry ce = new BWCmdEntry(c.Session, c, null, mth.Name, 0, BWCmdEntry.CmdMode.User, BWCmdEntry.EntryMode.consolidated, args != null && args.Length > 0 ? args : mth.ArgsArray);
            return ce.post();
        }
    }
}
