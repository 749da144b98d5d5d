/*
 * Channel kinds; openChannel defaults to longpoll and reads comet/<sid> for stream.
 */
namespace AlnoLio
{
	public enum BWChannelType { none, stream, longpoll, websocket }
}
