/*
 * Adds enveloped XML digital signatures to an XmlDocument and checks them, and serializes a
 * document to indented text in a chosen encoding. The two key-source overloads of Sign, one taking
 * a certificate subject name and one taking PFX bytes with a password, both end in the overload
 * that takes an AsymmetricAlgorithm. That overload does the actual signing. ValidateSignature
 * reads back the first Signature element in the XML-DSig namespace and checks it against a
 * certificate given as bytes.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;

namespace Quabeno.Tools.Core.Extensions
{
    internal static class XmlDocumentExtensions
    {
        public static void Sign(this XmlDocument document, string keySubjectName)
        {
            if (keySubjectName == null || string.IsNullOrEmpty(keySubjectName.Trim()))
            {
                throw new ArgumentNullException("keySubjectName");
            }
            X509Certificate2 x509Certificate = null;
            X509Store x509Store = null;
            try
            {
                // The personal store of the local machine is searched first, and the current
                // user's store only if nothing is found there. The first match is used.
                x509Store = new X509Store(StoreLocation.LocalMachine);
                x509Store.Open(OpenFlags.ReadOnly);
                // FindBySubjectName matches part of the subject name, and validOnly false means
                // expired or untrusted certificates also match.
                x509Certificate = (from X509Certificate2 c in x509Store.Certificates.Find(X509FindType.FindBySubjectName, keySubjectName, false)
                                   select c).FirstOrDefault<X509Certificate2>();
            }
            finally
            {
                x509Store.Close();
            }
            if (x509Certificate == null)
            {
                try
                {
                    x509Store = new X509Store(StoreLocation.CurrentUser);
                    x509Store.Open(OpenFlags.ReadOnly);
                    x509Certificate = (from X509Certificate2 c in x509Store.Certificates.Find(X509FindType.FindBySubjectName, keySubjectName, false)
                                       select c).FirstOrDefault<X509Certificate2>();
                }
                finally
                {
                    x509Store.Close();
                }
            }
            if (x509Certificate == null)
            {
                throw new ArgumentException("No certificate found with subject name \"" + keySubjectName + "\"");
            }
            document.Sign(x509Certificate.PrivateKey);
        }

        public static void Sign(this XmlDocument document, byte[] privateKey, string keyPassword)
        {
            if (privateKey == null)
            {
                throw new ArgumentNullException("privateKey");
            }
            // Loads the certificate and its private key from PFX bytes into the machine key set.
            var x509Certificate = new X509Certificate2(privateKey, keyPassword, X509KeyStorageFlags.MachineKeySet);
            document.Sign(x509Certificate.PrivateKey);
        }

        public static void Sign(this XmlDocument document, AsymmetricAlgorithm privateKey)
        {
            if (document == null)
            {
                throw new ArgumentNullException("document");
            }
            if (privateKey == null)
            {
                throw new ArgumentNullException("privateKey");
            }
            var signedXml = new SignedXml(document)
            {
                SigningKey = privateKey,
                SignedInfo =
                {
                    CanonicalizationMethod = "http://www.w3.org/TR/2001/REC-xml-c14n-20010315"
                }
            };
            // An empty reference URI signs the whole document, and the enveloped transform leaves
            // the Signature element itself out of the digest.
            var reference = new Reference(string.Empty);
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform(false));
            signedXml.AddReference(reference);
            signedXml.ComputeSignature();
            var xml = signedXml.GetXml();
            // The signature is added as the last child of the root element, so the document needs
            // a root element before signing.
            document.DocumentElement.AppendChild(xml);
        }

        public static bool ValidateSignature(this XmlDocument document, byte[] publicKey)
        {
            if (document == null)
            {
                throw new ArgumentNullException("document");
            }
            if (publicKey == null)
            {
                throw new ArgumentNullException("publicKey");
            }
            var elementsByTagName = document.GetElementsByTagName("Signature", "http://www.w3.org/2000/09/xmldsig#");
            if (elementsByTagName == null || elementsByTagName.Count == 0)
            {
                return false;
            }
            // Only the first Signature element is checked. A document without one returns false
            // instead of throwing.
            var xmlNode = elementsByTagName[0];
            var signedXml = new SignedXml(document);
            signedXml.LoadXml((XmlElement)xmlNode);
            var certificate = new X509Certificate2(publicKey);
            // Passing true checks only the signature against the certificate's public key, without
            // building or validating a certificate chain.
            return signedXml.CheckSignature(certificate, true);
        }

        public static string ToString(this XmlDocument document, Encoding encoding)
        {
            string result;
            using (var memoryStream = new MemoryStream())
            {
                var settings = new XmlWriterSettings
                {
                    Encoding = encoding,
                    ConformanceLevel = ConformanceLevel.Document,
                    Indent = true
                };
                // The writer leaves the stream open when it is disposed, and disposing it flushes
                // the output before the stream is rewound and read back.
                using (var xmlWriter = XmlWriter.Create(memoryStream, settings))
                {
                    document.Save(xmlWriter);
                }
                using (var streamReader = new StreamReader(memoryStream, encoding))
                {
                    memoryStream.Seek(0L, SeekOrigin.Begin);
                    result = streamReader.ReadToEnd();
                }
            }
            return result;
        }
    }
}
