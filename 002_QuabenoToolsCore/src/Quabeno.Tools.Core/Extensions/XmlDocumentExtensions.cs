namespace Quabeno.Tools.Core.Extensions {
    using System;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Security.Cryptography.Xml;
    using System.Text;
    using System.Xml;

    /// <summary>
    /// Various <see cref="XmlDocument"/> extension methods.
    /// </summary>
    internal static class XmlDocumentExtensions {
        /// <summary>
        /// Signs the XmlDocument using a certificate from the machine certificate store which has the specified subject name.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="keySubjectName">Name of the key subject.</param>
        /// <exception cref="System.ArgumentNullException">keySubjectName</exception>
        /// <exception cref="System.ArgumentException">No certificate found with the specified subject name.</exception>
        public static void Sign(this XmlDocument document, string keySubjectName) {
            // A name that is only whitespace is rejected too, and it is also reported as
            // ArgumentNullException.
            if (keySubjectName == null || string.IsNullOrEmpty(keySubjectName.Trim()))
                throw new ArgumentNullException("keySubjectName");

            X509Store store = null;
            X509Certificate2 cert = null;
            try {
                // The machine store's personal certificates are searched first. The current user's
                // store is only searched when the machine store has no match.
                store = new X509Store(StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadOnly);
                // Passing false means expired or untrusted certificates also match. When several
                // certificates match, the first one wins.
                cert = store.Certificates.Find(X509FindType.FindBySubjectName, keySubjectName, false).Cast<X509Certificate2>().FirstOrDefault();
            } finally {
                store.Close();
            }

            if (cert == null) {
                try {
                    store = new X509Store(StoreLocation.CurrentUser);
                    store.Open(OpenFlags.ReadOnly);
                    cert = store.Certificates.Find(X509FindType.FindBySubjectName, keySubjectName, false).Cast<X509Certificate2>().FirstOrDefault();
                } finally {
                    store.Close();
                }
            }

            if (cert == null)
                throw new ArgumentException("No certificate found with subject name \"" + keySubjectName + "\"");

            // A certificate without a private key passes null here, and the overload then throws
            // ArgumentNullException.
            Sign(document, cert.PrivateKey);
        }

        /// <summary>
        /// Signs the XmlDocument using a certificate.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="privateKey">The private key byte array.</param>
        /// <param name="keyPassword">The key password.</param>
        /// <exception cref="ArgumentNullException">
        /// document
        /// or
        /// privateKey
        /// </exception>
        public static void Sign(this XmlDocument document, byte[] privateKey, string keyPassword) {
            if (privateKey == null)
                throw new ArgumentNullException("privateKey");

            // MachineKeySet stores the imported key in the machine key store instead of the user
            // profile.
            var cert = new X509Certificate2(privateKey, keyPassword, X509KeyStorageFlags.MachineKeySet);
            Sign(document, cert.PrivateKey);
        }

        /// <summary>
        /// Signs the XmlDocument using a PrivateKey.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="privateKey">The private key.</param>
        /// <exception cref="System.ArgumentNullException">
        /// document
        /// or
        /// privateKey
        /// </exception>
        public static void Sign(this XmlDocument document, AsymmetricAlgorithm privateKey) {
            if (document == null)
                throw new ArgumentNullException("document");

            if (privateKey == null)
                throw new ArgumentNullException("privateKey");

            var signedXml = new SignedXml(document);
            signedXml.SigningKey = privateKey;

            // Canonical XML without comments, so comment nodes are not part of the signed content.
            signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigC14NTransformUrl;
            // An empty URI references the whole document. The enveloped transform leaves the
            // Signature element out of the digest, so appending it afterwards does not change the
            // digest.
            var reference = new Reference(string.Empty);
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform(false));
            signedXml.AddReference(reference);

            signedXml.ComputeSignature();

            var xmlDigitalSignature = signedXml.GetXml();

            // The signature is appended as the last child of the root element.
            document.DocumentElement.AppendChild(xmlDigitalSignature);
        }

        /// <summary>
        /// Validates the signature of the Xml document using a public key.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="publicKey">The public key byte array.</param>
        /// <returns><c>true</c> if the document has been signed with the public key's matching private key; otherwise <c>false</c>.</returns>
        /// <exception cref="ArgumentNullException">
        /// document
        /// or
        /// publicKey
        /// </exception>
        public static bool ValidateSignature(this XmlDocument document, byte[] publicKey) {
            if (document == null)
                throw new ArgumentNullException("document");

            if (publicKey == null)
                throw new ArgumentNullException("publicKey");

            // Only the first Signature element in the XMLDSig namespace is checked. An unsigned
            // document returns false instead of throwing.
            var nodeList = document.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
            if (nodeList == null || nodeList.Count == 0)
                return false;

            var node = nodeList[0];

            var signedXml = new SignedXml(document);
            signedXml.LoadXml((XmlElement)node);

            var cert = new X509Certificate2(publicKey);
            // Passing true checks only that the signature matches this certificate's key; the
            // certificate chain and its validity dates are not checked.
            return signedXml.CheckSignature(cert, true);
        }

        /// <summary>
        /// Returns the XmlDocument as a string (OuterXml does not output header information - this method
        /// fixes that including both encoding information and indentation).
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="encoding">The encoding to use.</param>
        /// <returns>The string representation of the XmlDocument</returns>
        public static string ToString(this XmlDocument document, Encoding encoding) {
            using (var ms = new MemoryStream()) {
                // With ConformanceLevel.Document the XML declaration is written, naming the given
                // encoding.
                var xmlWriterSettings = new XmlWriterSettings { Encoding = encoding, ConformanceLevel = ConformanceLevel.Document, Indent = true };
                using (var xmlWriter = XmlWriter.Create(ms, xmlWriterSettings))
                    document.Save(xmlWriter);

                // The writer has already been disposed, so all output is flushed into the stream
                // before it is rewound and read. The reader uses the same encoding the writer
                // used.
                using (var sr = new StreamReader(ms, encoding)) {
                    ms.Seek(0, SeekOrigin.Begin);
                    return sr.ReadToEnd();
                }
            }
        }
    }
}
