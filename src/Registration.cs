using System;
using ActionRunner.Properties;
using ActionRunner.ProductRegistration;

namespace ActionRunner
{
    public class Registration
    {
        /// <summary>
        /// True only when a serial number is stored and the licence server confirms it now. No
        /// stored number, a refusal, or any failure to reach the server gives false.
        /// </summary>
        public bool IsRegistered
        {
            get
            {
                var serialNumber = Settings.Default.SerialNumber;
                if (String.IsNullOrEmpty(serialNumber))
                {
                    return false;
                }
                try
                {
                    return new RegistrationService().RegisterActionRunner(serialNumber);
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
    }
}
