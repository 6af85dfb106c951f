/*
 * Loads license text from a store that subclasses supply and runs it through a fixed chain of
 * checks, returning a T whose ValidationCode names the first stage that failed. The stages are
 * load, empty check, LicenseData parse, XML signature check against the embedded certificate,
 * InitializeFromLicenseData, and then the subclass's ValidateLicense hook. Each stage catches its
 * own exceptions and turns them into a fresh T carrying a code and a message, so failures in these
 * stages reach the caller as a code and not as an exception.
 */
namespace Quabeno.Tools.Core.Licensing {
    using System;
    using System.Security.Cryptography.X509Certificates;
    using System.Xml;
    using global::Quabeno.Tools.Core.Extensions;

    public abstract class LicenseManagerBase<T> where T : License, new() {
        /// <summary>
        /// Base64 text that GetLicense decodes with Convert.FromBase64String and passes to
        /// ValidateSignature, which builds an X509Certificate2 from the bytes. The line breaks
        /// inside the verbatim literal are whitespace, which that decoder ignores.
        /// </summary>
        private const string PublicKey = @"
            LS0tLS1CRUdJTiBDRVJUSUZJQ0FURS0tLS0tCk1JSUZoRENDQTJ5Z0F3SUJBZ0lCQWpBTkJna3Foa2lHOXcwQkFRMEZBREIrTVFzd0NRWURWUVFHRXdKRVJ
            URVEKTUE0R0ExVUVDQk1IUW1GMllYSnBZVEVNTUFvR0ExVUVCeE1EU0c5bU1SUXdFZ1lEVlFRS0V3dE1RVTVUUTA4ZwpSMjFpU0RFY01Cb0dBMVVFQXhNVF
            RFRk9VME5QTFZKdmIzUXRRMEV0TWpBeE5ERWJNQmtHQ1NxR1NJYjNEUUVKCkFSWU1ZMkZBYkdGdWMyTnZMbVJsTUI0WERURTBNRFl3TVRFeU1EQXdNRm9YR
            FRRME1EWXdNVEV5TURBd01Gb3cKZkRFTE1Ba0dBMVVFQmhNQ1JFVXhFREFPQmdOVkJBZ1RCMEpoZG1GeWFXRXhEREFLQmdOVkJBY1RBMGh2WmpFVQpNQklH
            QTFVRUNoTUxURUZPVTBOUElFZHRZa2d4R2pBWUJnTlZCQU1URVV4QlRsTkRUeTFNVXkxTWFXTmxibk5sCk1Sc3dHUVlKS29aSWh2Y05BUWtCRmd4allVQnN
            ZVzV6WTI4dVpHVXdnZ0lpTUEwR0NTcUdTSWIzRFFFQkFRVUEKQTRJQ0R3QXdnZ0lLQW9JQ0FRQ3FuZjFaOHZvNFRVdVRVcys5OTlnK3JHQ010dS9LWVRBSF
            k2UGNXOCtwNmkwYgpDL0VPRGxwNGNZaHNnL3ZOazdDd04wSVlLK3pCM1Z3VEQ3UWdRR0pMSE0wdUJ3VGFSRm9yRnVMWGlXdSt6elY1CmE2VGpod3hCRW1pQ
            0IwS053cTRmSUs1dVNiRjhwaGpseTlWanh2QnRUR2prQ1BQV0JydFM3MWo0d09nekprZ08KSVl2QXo5dzJERTA2Y3BSM0crWDdlZFp5c1dtQWFTSFNscGFX
            UnFTeC9ISGxpakRvQ21xZUpXYWxTWlVJMU1tRwpqZG5Hby9VTnRZTWtNVjl1eTZYWDhqZnR0MjlOZGsyZlNqSDlrQkZ4V3RJZGZCVFd0VlhNdko2Y3RWanZ
            uRUtoCmlXc3dEVHJIZmNoa2I2c0ZuMVdFSnFrUXNGQVFoQ0R0VlQzY1g5T3NobkVNamRMVEQybk5IZDNYVWZtS25WSEwKa1lLMXE4djJCRjd1WTRNUTdrUm
            1tbkJkMkZEbGQzS1c4R3FYNkxFbzJrNWQ3RUpEdXkrUHhmaTFFK1NtL2V2NwpPaCt4YXp2MGFwR3Z2TXVnVFlZQ1J4UUlFMVNyVWVjTW9vVTNPTE44bmlEW
            EE3cmVxUDN3V0dGUVh5d0FCV3ZoCjllbk4rbG1JZnh2dlNyQ2JPV0JxS1hBRFVVdlEvMkN0NHdSTHJkUWVjVmpYK2VjMUhGeWcyTWxKMnZ0bDU0YVkKZmVr
            MTA1bDBTQ0F3VU1WdDltbm5VbGkvWXphUnhzWVJMVlFqcFl0VHVJMEJXUER6WkRESUVFRDJhVDVTMTRTKwpIM2ozNE1YOFUxaDBBT0tkbVV1aS83Yzg0eVR
            2U0daMEJWbEFheEFpQU1IK0FVNXAxZTdnMVBucVNjaTNWd0lECkFRQUJvdzh3RFRBTEJnTlZIUThFQkFNQ0I0QXdEUVlKS29aSWh2Y05BUUVOQlFBRGdnSU
            JBRFpJTDEvdkZMVisKUkxCYjNJL0tvSTVDZTROUStod21xdlFWbDBRNzNybTJsN050QTZGWEk1OGRIaUhHWk9WMk5LRms4aVQ4UlJpUAp5T1o0TFRUdnVwO
            GNhQXNMNkNCbDgrc1BZdzBsU0FmT2M0d2hjNjZaVmdsSTQ0NFdwanJ0OUF1TmVPQ1VIV04yCjZrTEJoN25rK0lhamVmWUx0ZE9NdlJKZHhUWVRUQUQ1MXF5
            Z1dtaVdGbVhoR3F6QVU3R010Wkx3NEZhL2pnVXoKeEw2eDJJUVdFR2crRHBUQ2dTdENoaXJPWGpDQ2Vkb0hPVjQvU1l2YmJTTEt2M0tEdG5OVmc2M0V2d3V
            KVlVlbgo1VW9ubEJybDJDQWFCUXpyQ3IvTTRXZFg4Qk1ZOTg2aDVvSC9PcHVOR0QwSFBySzd3NThuRGNiNTB0bjJlc2I0ClBkcEJBK0cvcDJ4QlJoOHVuRk
            03Y3g2SHFES1dmZURnZWNDdE1yZ3M0aXJDMllwYTl1c29RRGxUWXNQd1JGQm4KZ0tlcmZackNkbkxxc200d2gyUTFOU3BDNjJ1blNBZG5DdWRDK3NXNjM4V
            1p2TmVLRVpsTWEyaWR3Z0dqNzZ6Ugp3VUZ2NmR0S1NTQTZKVWVmTFZNT3Q0Zkw4a3k4b1l2ODk2Tkc4VnhHZTAzYWVGcHRieUNrVDlVNnNYZUhFUU9aCkt2
            WVQxRXpCRDFUZHpFQm4vdHdZdGNIRFd2Y3FGL2pwdk83a3Vlc1J6aUd5ektPZ1dTU080UUMyZ1ZJZzUyQTAKdWY1cytsUFlQdGkwNHp5RjZud29Xd3dPVHB
            PL0owdTdrZ0JvbHVhZXZkbnVuUkxUcVEyT3lNVnZaUnVTWGEzTQpjOFppQ2V5eDVpRGRBR2NZVDdtZWVYSmxCZ0FIMVljUgotLS0tLUVORCBDRVJUSUZJQ0
            FURS0tLS0tCg==";

        protected abstract string LoadLicenseData();
        protected abstract void SaveLicenseData(string licenseData);
        /// <summary>
        /// Runs last, and only for a license that passed parsing, the signature check and
        /// initialization. Its Code and Message overwrite the license's state, and a null Message
        /// is stored as empty.
        /// </summary>
        protected abstract LicenseValidationResult ValidateLicense(T license);

        public T GetLicense() {
            string licenseData = null;

            try {
                licenseData = LoadLicenseData();
            } catch (Exception ex) {
                // ex.ToString puts the exception type and stack trace into ValidationMessage.
                return new T {ValidationCode = LicenseValidationCode.InvalidStorage, ValidationMessage = "Invalid license data storage: " + ex.ToString()};
            }

            // Null, empty and whitespace-only text all count as Missing. For example, a store
            // returning only spaces never reaches parsing.
            if (licenseData == null || string.IsNullOrEmpty(licenseData.Trim()))
                return new T { ValidationCode = LicenseValidationCode.Missing, ValidationMessage = "No license data found" };

            LicenseData license = null;
            try {
                license = new LicenseData(licenseData);
            } catch (Exception ex) {
                return new T { ValidationCode = LicenseValidationCode.InvalidDeserialization, ValidationMessage = "Failed to deserialize license data: " + ex.ToString() };
            }

            if (license == null)
                return new T { ValidationCode = LicenseValidationCode.InvalidNullDeserialization, ValidationMessage = "Deserialized license data is null" };

            // Signature check
            try {
                var doc = new XmlDocument();
                // With no resolver, external resources such as a DTD are not fetched while the
                // text loads.
                doc.XmlResolver = null;
                doc.LoadXml(licenseData);
                // ValidateSignature returns false when there is no Signature element, so unsigned
                // text ends as InvalidSignature. It checks only the signature value against the
                // certificate's key, not the certificate chain.
                if (!doc.ValidateSignature(Convert.FromBase64String(PublicKey)))
                    return new T { ValidationCode = LicenseValidationCode.InvalidSignature, ValidationMessage = "Invalid signature" };

            } catch (Exception ex) {
                // Text that is not XML, a malformed Signature element, or certificate bytes that
                // fail to load end here as SignatureCheckFailed.
                return new T { ValidationCode = LicenseValidationCode.SignatureCheckFailed, ValidationMessage = "Failed to check signature: " + ex.ToString() };
            }

            // If either later stage throws, this instance is dropped and a new T is returned, so a
            // half-initialized license never escapes.
            var validatedLicense = new T();
            try {
                validatedLicense.InitializeFromLicenseData(license);
            } catch (Exception ex) {
                return new T { ValidationCode = LicenseValidationCode.InvalidData, ValidationMessage = "Failed to initialize license: " + ex.ToString() };
            }

            try {
                var result = ValidateLicense(validatedLicense);
                // Until this point the license keeps the constructor's NotValidated code, so the
                // subclass result alone decides IsValid. FileLicenseManager, for example, returns
                // Valid.
                validatedLicense.ValidationCode = result.Code;
                validatedLicense.ValidationMessage = result.Message ?? string.Empty;
            } catch (Exception ex) {
                return new T { ValidationCode = LicenseValidationCode.ValidationFailed, ValidationMessage = "Failed to initialize validate license: " + ex.ToString() };
            }

            return validatedLicense;
        }

        /// <summary>
        /// File read errors propagate to the caller, and the text is stored as read, without a
        /// signature check.
        /// </summary>
        public void ImportLicenseFromFile(string filePath) {
            var license = System.IO.File.ReadAllText(filePath);
            ImportLicenseFromString(license);
        }

        public void ImportLicenseFromString(string licenseData) {
            // Nothing is validated here, so a bad license only shows up on the next GetLicense
            // call.
            SaveLicenseData(licenseData);
        }
    }
}
