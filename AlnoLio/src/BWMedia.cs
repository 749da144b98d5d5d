using System.Media;

namespace AlnoLio
{
	public static class BWMedia
	{
		// Plays the system sound for a message type name (error, warning, question, info).
		public static void playSound(string name)
		{
			switch (name)
			{
				case "error": SystemSounds.Hand.Play(); break;
				case "warning": SystemSounds.Exclamation.Play(); break;
				case "question": SystemSounds.Question.Play(); break;
				case "info": SystemSounds.Asterisk.Play(); break;
			}
		}
	}
}
