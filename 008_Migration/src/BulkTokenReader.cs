/*
 * Pulls the bulk enrollment token out of a join package held in memory as a WIM archive. It checks
 * each image in index order for Multivariant\0\customizations.xml, deserializes that file into
 * WindowsCustomizations and returns the BPRT value from the first image that has one. An image
 * without the file, with a file that deserializes to null or with no BPRT is skipped. If no image
 * gives a value, or any read throws, the method logs an error and returns null.
 */
using System;
using System.IO;
using DiscUtils.Wim;
using System.Xml.Serialization;
using WelbeRia.PowerSyncPro.MigrationAgent.Actions.DomainJoin.PackageData;

namespace Migration {
    internal class BulkTokenReader : IHashProvider {
        public BulkTokenReader() {
        }
        /// <summary>
        /// Returns the first non-null BPRT in image order. For example, if image 0 lacks the file
        /// and image 1 has no BPRT, the value from image 2 is returned. An exception in any image,
        /// including XML that fails to deserialize, ends the search for all remaining images.
        /// </summary>
        public string ComputeHash(byte[] packageBytes, ILoggingContext logger) {
            try {
                using (MemoryStream memoryStream = new MemoryStream(packageBytes)) {
                    WimFile wimFile = new WimFile(memoryStream);
                    for (int imageIndex = 0; imageIndex < wimFile.ImageCount; imageIndex++) {
                        using (WimFileSystem fileSystem = wimFile.GetImage(imageIndex)) {
                            if (fileSystem.Exists("Multivariant\\0\\customizations.xml")) {
                                using (DiscUtils.Streams.SparseStream fileStream = fileSystem.OpenFile("Multivariant\\0\\customizations.xml", FileMode.Open)) {
                                    var serializer = new XmlSerializer(typeof(WindowsCustomizations));
                                    var customizations = serializer.Deserialize(fileStream) as WindowsCustomizations;

                                    if (customizations == null) {
                                        logger.LogError("Customisations file inside the join package could not be deserialised");
                                      continue;  
                                    }

                                    // The null-conditional chain turns a missing element at any
                                    // level into null. So an absent Azure or Accounts section is
                                    // handled the same as a missing token: a warning is logged and
                                    // the next image is tried.
                                    var token = customizations.Settings?.Customizations?.Common?.Accounts?.Azure?.BPRT;

                                    if (token == null) {
                                        logger.LogWarning("Bulk enrollment token was found but null");
                                        continue;  
                                    }
                                    
                                    return token;
                                }
                            }
                        }
                    }
                    logger.LogError("No bulk enrollment token found in the join package file");
                    return null;
                }
            } catch (Exception exception) {
                logger.LogError(exception, "Could not read join package file");
                return null;
            }
        }
    }
}
