/*
 * Points Windows services at migrated user accounts. Every installed service is scanned and its
 * logon user read, keeping services whose user is not blank and whose name is not the agent's own.
 * Each kept user is then resolved for the runbook through the document repository, and the
 * service's account name, not its password, is changed. Names of changed services build up in a
 * set shared across calls, and CompleteUpdates must run afterwards to set the runbook flag and
 * empty that set. Failures are logged at every level and never thrown to the caller.
 */
using Scrutor;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.ServiceProcess;
using System.ComponentModel;

namespace Migration
{
    /// <summary>
    /// Class that updates the service user of services after migration
    /// </summary>
    public class ServicePermissionUpdater : IResponseWriter
    {
        /// <summary>
        /// To track if we have updated security
        /// </summary>
        private HashSet<string> _updatedSecurity = new HashSet<string>();

        /// <summary>
        /// Changes the account of each service that needs updating to its translated user
        /// </summary>
        public void UpdateServicePermissions(bool isTest, IDocumentRepository userResolver, Runbook runbook, ILoggingContext logger)
        {
            // This catch logs any failure in scanning or updating so that it never reaches the
            // caller.
            try
            {
                var theServicesToUpdate = GetServicesNeedingUpdate(userResolver, runbook, logger);

                // Test mode does the same lookups but changes no service and records nothing in
                // the tracking set, so a later CompleteUpdates leaves the runbook flag unset.
                if (isTest)
                {
                    // For test mode, only resolve the users without actually making changes
                    theServicesToUpdate.ForEach(service =>
                    {
                        var safeUserToUse = userResolver.Lookup(runbook.Id, service.ServiceUserSourceName);
                    });
                }
                else
                {
                    UpdateServices(theServicesToUpdate, runbook, userResolver, logger);
                }
            }
            catch (Exception e)
            {
                logger.Exception(e, "Error Occurred renaming service permissions. Service Permission update failed");
            }
        }

        /// <summary>
        /// Service permission update helper containing logic to determine which services need updating
        /// </summary>
        private List<ServiceEntry> GetServicesNeedingUpdate(IDocumentRepository userResolver, Runbook runbook, ILoggingContext logger)
        {
            List<ServiceEntry> theServicesToUpdate = new List<ServiceEntry>();
            // GetServices returns the machine's non-driver services, so each of them is checked.
            ServiceController[] servicesToScan = ServiceController.GetServices();

            foreach (ServiceController serviceController in servicesToScan)
            {
                // These placeholders keep the error log readable if reading the display name or
                // the user throws before they are assigned.
                string serviceFriendlyName = "Undetermined Service";
                string serviceUser = "Undetermined User";

                try
                {
                    string serviceName = serviceController.ServiceName;
                    serviceFriendlyName = serviceController.DisplayName;

                    serviceUser = RegistryAclHelper.GetUsernameOfService(serviceName);

                    // A service whose user is empty or only whitespace is skipped.
                    if (!string.IsNullOrEmpty(serviceUser.Trim()))
                    {
                        // Check if this service needs updating
                        if (ServiceNeedsUpdate(serviceName, serviceFriendlyName, serviceUser))
                        {
                            var serviceToUpdate = new ServiceEntry
                            {
                                ServiceName = serviceName,
                                ServiceFriendlyName = serviceFriendlyName,
                                ServiceUserSourceName = serviceUser
                            };

                            theServicesToUpdate.Add(serviceToUpdate);
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failure on one service is logged, and the scan goes on with the next.
                    logger.Exception(e, $"Error Occurred determining services to update {serviceFriendlyName} to user {serviceUser}");
                }
            }

            return theServicesToUpdate;
        }
        
        /// <summary>
        /// Determines if a service needs updating
        /// </summary>
        private bool ServiceNeedsUpdate(string serviceName, string serviceFriendlyName, string serviceUser)
        {
            // Every service passes except the agent's own, matched by exact, case-sensitive name.
            // The display name and user are not consulted.
            if (serviceName != "PowerSyncPro Migration Agent") return true;
            else
                return false;
        }

        /// <summary>
        /// Performs the actual service updates
        /// </summary>
        private void UpdateServices(List<ServiceEntry> servicesToUpdate, Runbook runbook, IDocumentRepository userResolver, ILoggingContext logger)
        {
            try
            {
                foreach (var service in servicesToUpdate)
                {
                    try
                    {
                        // The lookup is keyed by the runbook id and the service's current account
                        // name.
                        var safeUsers = userResolver.Lookup(runbook.Id, service.ServiceUserSourceName);
                        // A service changes only when the lookup is unambiguous, with exactly one
                        // SAM account name or exactly one UPN. A null result or several matches
                        // leave the service untouched, with no log entry.
                        if (safeUsers != null && (safeUsers.SamAccountNames.Count == 1 || safeUsers.UserPrincipalNames.Count == 1))
                        {
                            // A unique SAM name wins and is qualified with the target short
                            // domain, so SAM "svc1" with domain "TGT" gives "TGT\svc1". Otherwise
                            // the single UPN is used as is; for example, two SAM names and one UPN
                            // select the UPN.
                            var safeUserToUse = safeUsers.SamAccountNames.Count == 1 ? $@"{runbook.TargetShortDomainName}\{safeUsers.SamAccountNames.First()}" : safeUsers.UserPrincipalNames.First();
                            logger.ReportInfo($"{safeUserToUse} determined as new User Name for Service.");

                            // Change the service username (not password)
                            RegistryAclHelper.ChangeUsernameOnService(service.ServiceName, safeUserToUse);
                            logger.ReportInfo($"Service {service.ServiceFriendlyName} permission changed.");

                            // Track that we've updated this service
                            _updatedSecurity.Add(service.ServiceName);
                        }
                    }
                    catch (Exception e)
                    {
                        // One service failing is logged, and the remaining services are still
                        // processed.
                        logger.Exception(e, $"Error Occurred updating service {service.ServiceFriendlyName}");
                    }
                }
            }
            catch (Exception e)
            {
                logger.Exception(e, "Error Occurred iterating service collection. Service Permission update failed");
            }
        }

        /// <summary>
        /// Writes the last updated values into the final status object
        /// </summary>
        public void CompleteUpdates(Runbook runbook, ILoggingContext logger)
        {
            // The flag is set only when at least one service changed. Because the set is cleared,
            // a later call with no new changes leaves the flag as it was rather than resetting it.
            if (_updatedSecurity.Any())
            {
                runbook.ServicePermissionsUpdated = true;
                _updatedSecurity.Clear();
            }
        }

        /// <summary>
        /// Simple class to track services that need updating
        /// </summary>
        private class ServiceEntry
        {
            /// <summary>
            /// ServiceName identifies the service for the account change, and the friendly name
            /// appears only in log messages. The source user name is the account read before
            /// migration and serves as the lookup key.
            /// </summary>
            public string ServiceName { get; set; }
            public string ServiceFriendlyName { get; set; }
            public string ServiceUserSourceName { get; set; }
        }
    }
}
