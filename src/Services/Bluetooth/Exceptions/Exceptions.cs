/*
 * Exceptions for Bluetooth failures: connection errors, a scooter not found, an unrecognised
 * device reply and general communication errors, each passing only its message to Exception.
 */
using System;

namespace Zalraria.Services.Bluetooth.Exceptions
{
    public class DeviceConnectionException : Exception
    {
        public DeviceConnectionException(string message) : base(message)
        { }
    }

    public class ScooterNotFoundException : Exception
    {
        /// <summary>
        /// The parameterless form leaves the base Exception message in place.
        /// </summary>
        public ScooterNotFoundException() : base()
        { }
        public ScooterNotFoundException(string message) : base(message)
        { }
    }

    public class UnknownDeviceResponseException : Exception
    {
        public UnknownDeviceResponseException(string message) : base(message)
        { }
    }

    public class BluetoothCommunicationException: Exception
    {
        public BluetoothCommunicationException(string message) : base(message)
        { }
    }
}
