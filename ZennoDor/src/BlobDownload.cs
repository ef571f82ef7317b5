/*
 * Lets a user pick a local path and saves a named PDF blob from the "wallspecspdf" container
 * there, through a blob client whose base address the constructor takes from app settings.
 */
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using System;
using System.Windows.Forms;

namespace ZennoDor
{
    public class BlobDownload
    {
        private string pdfContainerName;
        private CloudStorageAccount cloudStorageAccount;
        private CloudBlobClient blobClient;
        Uri baseUri;

        public BlobDownload(bool isInternalUser = false)
        {
            // BlobBaseURL is read even for internal users, so the key must exist; a missing key
            // gives null and the Uri constructor throws.
            baseUri = new Uri(System.Configuration.ConfigurationManager.AppSettings["BlobBaseURL"]);
            pdfContainerName = "wallspecspdf";
            if (isInternalUser)
            {
                // Internal users swap the default address for InternalBlobBaseURL.
                baseUri = new Uri(System.Configuration.ConfigurationManager.AppSettings["InternalBlobBaseURL"]);
            }
            blobClient = new CloudBlobClient(baseUri);
        }

        /// <summary>
        /// Download the wall specs PDF file.
        /// </summary>
        /// <param name="fileName">PDF file name</param>
        public void DownloadFile(string fileName)
        {
            // Get a reference to a container that's associated with the service client.
            CloudBlockBlob blob = blobClient.GetContainerReference(pdfContainerName)
                .GetBlockBlobReference(fileName);

            using (SaveFileDialog sf = new SaveFileDialog())
            {
                sf.Filter = @"PDF file (*.pdf) | *.pdf";
                sf.Title = "Save PDF";
                sf.FileName = fileName;

                // The blob is fetched only after the user confirms, so cancelling downloads
                // nothing.
                if (sf.ShowDialog() == DialogResult.OK)
                {
                    // FileMode.Create overwrites any file already at the chosen path.
                    blob.DownloadToFile(sf.FileName, System.IO.FileMode.Create);
                }
            }
        }

    }
}
