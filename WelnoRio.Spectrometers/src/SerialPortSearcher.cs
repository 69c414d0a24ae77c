/*
 * Finds COM ports on the local machine that belong to recognised spectrometer devices, using WMI.
 * FindSpectrometerComPorts connects a scope with PrepareOptions and PrepareScope, queries every
 * Plug and Play entity, and keeps those whose caption names a COM port. It keeps a port only when
 * UsbDeviceProperties built from the entity's DeviceID reports itself valid.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.IO.Ports;

namespace WelnoRio.Spectrometers
{
    public class SerialPortSearcher
    {
        #region Methods

        /// <summary>
        /// Connects as the calling user: impersonation, default authentication and privileges
        /// enabled.
        /// </summary>
        public static ConnectionOptions PrepareOptions()
        {
            ConnectionOptions options = new ConnectionOptions();
            options.Impersonation = ImpersonationLevel.Impersonate;
            options.Authentication = AuthenticationLevel.Default;
            options.EnablePrivileges = true;

            return options;
        }

        public static ManagementScope PrepareScope(string machineName, ConnectionOptions options, string path)
        {
            ManagementScope scope = new ManagementScope();
            // The path is the machine name behind a UNC prefix, e.g. machine HOST1 and path
            // \root\CIMV2 give \\HOST1\root\CIMV2; Connect runs at once, so connection failures
            // surface here.
            scope.Path = new ManagementPath(@"\\" + machineName + path);
            scope.Options = options;
            scope.Connect();

            return scope;
        }

        public static List<SpectrometerSerialPortInfo> FindSpectrometerComPorts()
        {
            List<SpectrometerSerialPortInfo> lstSpecPorts = new List<SpectrometerSerialPortInfo>();
            ConnectionOptions options = PrepareOptions();
            ManagementScope scope = PrepareScope(Environment.MachineName, options, @"\root\CIMV2");

            // Query system for Plug and Play devices
            ObjectQuery query = new ObjectQuery("SELECT * FROM Win32_PnPEntity");

            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query))
            {
                ManagementObjectCollection queryCollection = searcher.Get();
                string sPnPDesc = null;
                foreach (ManagementObject m in queryCollection)
                {
                    if (m != null)
                    {
                        object oPnPDesc = m["Caption"];
                        string sPnPDevID = m["DeviceID"].ToString();
                        if (oPnPDesc != null)
                        {
                            sPnPDesc = oPnPDesc.ToString();
                            // Captions such as "USB Serial Device (COM3)" are matched; from the
                            // last "(COM" the parentheses are stripped, giving "COM3" for both
                            // Name and Port.
                            if (sPnPDesc.Contains("(COM"))
                            {
                                SpectrometerSerialPortInfo spsp = new SpectrometerSerialPortInfo();
                                spsp.Name = sPnPDesc.Substring(sPnPDesc.LastIndexOf("(COM"))
                                    .Replace("(", string.Empty)
                                    .Replace(")", string.Empty);
                                spsp.Port = sPnPDesc.Substring(sPnPDesc.LastIndexOf("(COM"))
                                    .Replace("(", string.Empty)
                                    .Replace(")", string.Empty);
                                spsp.Description = sPnPDesc;
                                spsp.DeviceProperties = new UsbDeviceProperties(sPnPDevID);
                                // Ports whose device ID does not yield valid USB properties are
                                // dropped, so only known hardware is returned.
                                if (spsp.DeviceProperties.IsValid)
                                {
                                    lstSpecPorts.Add(spsp);
                                }
                            }
                        }
                    }
                }
            }

            return lstSpecPorts;
        }

        #endregion Methods
    }
}
