/*
 * Builds a channel for the requested BWChannelType: none gives a dummy, longpoll a long-poll
 * channel, websocket a websocket channel, and any other value a comet channel. The timeout is used
 * only for long-poll.
 */
using System;

namespace AlnoLio
{
    public class BWChannelFactory
    {
        public static IBWChannel create(Uri u, BWSession s, BWChannelType bcType, BWCompression.Mode cp, int timeout, BWChannelResponsiveCallback crb, BWChannelDataSetReadyCallback cb, BWChannelClosedCallback ccc)
        {
            IBWChannel channel;
            switch (bcType)
            {
                case BWChannelType.none:
                    channel = new BWDummyChannel();
                    break;

                case BWChannelType.longpoll:
                    channel = new BWLongPollChannel(timeout);
                    break;

                case BWChannelType.websocket:
                    channel = new BWWebSocketChannel();
                    break;

                default:
                    channel = new BWCometChannel();
                    break;
            }

            // Callbacks are attached before connect, so a notification raised as soon as the
            // channel connects still reaches its handlers.
            channel.setCallbacks(crb, cb, ccc);
            channel.connect(u, s, cp);
            return channel;
        }

        public BWChannelFactory()
        {
        }
    }
}
