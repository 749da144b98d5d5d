/*
 * Handles a method by doing nothing and reporting success.
 */
namespace AlnoLio
{
	public class BWNullProtocolHandler : BWProtocolHandler
	{
		/// <summary>
		/// Shared instance; the handler holds no state.
		/// </summary>
		public static BWNullProtocolHandler Default  = new BWNullProtocolHandler();
		#region BWProtocolHandler Members

        public bool process(BWCtrl c, BWMethod mth, params object[] args)
        {
            return true;
        }

        #endregion

	}
}
