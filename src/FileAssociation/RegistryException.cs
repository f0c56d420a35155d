/*
 * Declares an exception type derived from ApplicationException, whose three constructors pass
 * their arguments unchanged to the matching base constructors.
 */
using System;
using Microsoft.Win32;


namespace FileAssociation
{
	public class RegistryException : ApplicationException
	{
		public RegistryException() : base()
		{
		}

		public RegistryException(string message) : base(message)
		{
		}

		public RegistryException(string message, Exception innerException) : 
			base(message, innerException)
		{
		}
	}
}
