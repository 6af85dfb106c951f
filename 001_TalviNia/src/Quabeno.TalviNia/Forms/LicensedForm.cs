/*
 * Base for SharePoint layouts pages that depend on a product license: it keeps a form-validity
 * flag that starts true and builds localized error text, adding the license's validation message
 * and code unless the caller excludes them.
 */
using System;
using Quabeno.TalviNia.Services;
using Quabeno.Tools.SharePoint.Services.Licensing;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace Quabeno.TalviNia.Forms {
    public abstract class LicensedForm : UnsecuredLayoutsPageBase {
        private bool isValidForm = true;
        private string validationMessage = String.Empty;

        public bool IsFormValid {
            get {
                return isValidForm;
            }
            internal set {
                this.isValidForm = value;
            }
        }

        /// <summary>
        /// Each read creates a new LicenseService and fetches the license again, so nothing is
        /// cached between reads.
        /// </summary>
        public ProductLicense License {
            get {
                return this.GetLicense();
            }
        }

        public string GetLicenseErrorMessage(string resourceKey, bool excludeLicenseError) {
            string result = LocalizationService.Instance.GetLocalizedString(resourceKey);
            if (!excludeLicenseError) {
                // License is read twice here, which means two separate lookups.
                result = result + ". " + this.License.ValidationMessage + "(" + this.License.ValidationCode + ").";
            }
            return result;
        }

        private ProductLicense GetLicense() {
            LicenseService service = new LicenseService();
            ProductLicense license = service.GetLicense();
            // A null result is replaced by a default ProductLicense so callers can read its
            // members without null checks.
            if (license == null) {
                return new ProductLicense();
            }
            return license;
        }
    }
}
