/*
 * Two subtypes of ConfigurationException that add no members. Each constructor only passes its
 * message and inner exception to the base, so catching ConfigurationException also catches both of
 * them.
 */
using System;

namespace Belmeto.Configuration
{
	public class InvalidConfigurationException : ConfigurationException
	{
		public InvalidConfigurationException()
		{
		}

		public InvalidConfigurationException(string message) : base(message)
		{
		}

		public InvalidConfigurationException(string message, Exception inner) : base(message, inner)
		{
		}
	}

	public class MissingConfigurationException : ConfigurationException
	{
		public MissingConfigurationException()
		{
		}

		public MissingConfigurationException(string message) : base(message)
		{
		}

		public MissingConfigurationException(string message, Exception inner) : base(message, inner)
		{
		}
	}
}
