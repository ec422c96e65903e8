/*
 * Declares a plain marker attribute that has no members or stored data.
 */
using System;

namespace Zalraria.Droid 
{
	public class PreserveAttribute : Attribute
	{
		public PreserveAttribute ()
		{
		}
	}
}
