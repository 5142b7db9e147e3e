/*
 * Base type for the configuration exceptions in this namespace; it derives from
 * ConfigurationErrorsException, so handlers for that type also catch it.
 */
using System;
using System.Configuration;

namespace Belmeto.Configuration
{
	public class ConfigurationException : ConfigurationErrorsException
	{
		public ConfigurationException()
		{
		}

		public ConfigurationException(string message) : base(message)
		{
		}

		public ConfigurationException(string message, Exception inner) : base(message, inner)
		{
		}
	}
}
