using UnityEngine;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

namespace Dorvorio.Core.Managers.AppManagers

{
	public class CertificateUpdater : MonoBehaviour
	{
		void Start()
		{
			UpdateCACertificates();
		}

		void UpdateCACertificates()
		{
			string caCertFileName = "cacert.pem"; // Path to the CA certificate
			// Throws if cacert.pem is missing from StreamingAssets, and the callback is then never
			// installed.
			byte[] caCertBytes = File.ReadAllBytes(GetStreamingAssetsFilePath(caCertFileName)); // Read the CA certificate
			using (MemoryStream caCertStream = new MemoryStream(caCertBytes))
			{
				var caCertificates = new X509Certificate2Collection();
				caCertificates.Import(caCertStream.ToArray());

				// Set the custom validation callback
				ServicePointManager.ServerCertificateValidationCallback = (message, cert, chain, sslPolicyErrors) =>
				{
					if (sslPolicyErrors == SslPolicyErrors.None)
						return true;
					// A host-name mismatch is rejected outright and never rescued by the bundled
					// CAs.
					if (cert == null || chain == null || (sslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) != 0)
						return false;

					// The chain may end at an untrusted root. The thumbprint check below is what
					// restricts acceptance to the bundle.
					chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;

					// Add CA certificates to the chain
					foreach (var caCert in caCertificates)
					{
						chain.ChainPolicy.ExtraStore.Add(caCert);
					}

					// Validate the certificate chain
					if (!chain.Build(new X509Certificate2(cert)))
						return false;

					// Accept only chains that end in one of the bundled CA certificates
					var root = chain.ChainElements[chain.ChainElements.Count - 1].Certificate;
					foreach (var caCert in caCertificates)
					{
						if (caCert.Thumbprint == root.Thumbprint)
							return true;
					}
					return false;
				};
			}
		}

		string GetStreamingAssetsFilePath(string fileName)
		{
			// Use Path.Combine to create the path
			return Path.Combine(Application.streamingAssetsPath, fileName);
		}
	}
}
