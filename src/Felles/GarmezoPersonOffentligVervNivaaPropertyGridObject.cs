/*
 * Connects the public-office-level prefill to a property grid, where its OutputFields list is
 * shown and edited with OutputFieldEditor.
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
    public class GarmezoPersonOffentligVervNivaaPropertyGridObject : eDocument.Controls.PropertyGridObjectBase<GarmezoPersonOffentligVervNivaaPrefill> {
        /// <summary>
        /// The property only passes through: getting returns the prefill's list, and setting stores
        /// the new list on PrefillIntegration. It has no backing field of its own.
        /// </summary>
        [Category("Garmezo")]
        [Description("Felter som skal preutfylles.")]
        [Editor(typeof(OutputFieldEditor<GarmezoPersonOffentligVervNivaaOutput>), typeof(UITypeEditor))]
        public List<PrefillIntegrationOutputField<GarmezoPersonOffentligVervNivaaOutput>> OutputFields { get => PrefillIntegration.OutputFields; set => PrefillIntegration.OutputFields = value; }
    }
}
