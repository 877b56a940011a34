/*
 * Lets a form designer choose, in a property grid, which next-of-kin-type output fields the
 * prefill fills.
 */
using Common.Logging;
using eDocument;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Net.Http;
using eDocument.Controls;
using eDocument.Integration.Prefill;
using System.Web.Configuration;
using System.Web;
using eDocument.Core.Common;

namespace Garmezo.Preutfylling.Felles {
    public class GarmezoPersonPårørendetyperPropertyGridObject : eDocument.Controls.PropertyGridObjectBase<GarmezoPersonPårørendetyperPrefill> {
        /// <summary>
        /// The getter returns, and the setter replaces, PrefillIntegration.OutputFields, so the
        /// grid never works on a separate copy. Editor sets OutputFieldEditor for the
        /// next-of-kin-type output type.
        /// </summary>
        [Category("Garmezo")]
        [Description("Felter som skal preutfylles.")]
        [Editor(typeof(OutputFieldEditor<GarmezoPersonPårørendetyperOutput>), typeof(UITypeEditor))]
        public List<PrefillIntegrationOutputField<GarmezoPersonPårørendetyperOutput>> OutputFields { get => PrefillIntegration.OutputFields; set => PrefillIntegration.OutputFields = value; }
    }
}
