/*
 * Declares a callback that receives a session, a BWError code and an exception.
 */
using System;

namespace AlnoLio
{
	public delegate void ComErrorDelegate(BWSession s, BWXmlRpcClient.BWError.Code c, Exception x);
}
