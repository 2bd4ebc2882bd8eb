/*
 * Reports the app version and a hardware identifier as strings.
 */
using System;

namespace DeliveryPlus.Core.Services
{
    public interface IVersionService
    {
        string Version();
        string HardwareID();
    }
}
