/*
 * Lets the user pick the schema object of a model that a recording is made for. OK closes with
 * DialogResult.OK and the chosen SchemaObjectId; Cancel leaves it at "-1".
 */
using System.Collections.Generic;
using System.Windows.Forms;
using AutoRobo.WebApi.Entities;

namespace AutoRobo.ClientLib.PageHooks
{
    public class SchemaObjectSelect : Form
    {
        readonly ListBox _list = new ListBox { Dock = DockStyle.Fill, DisplayMember = "Name" };

        public SchemaObjectSelect(string modelId, List<SchemaObject> schemaObjects)
        {
            Text = "Model " + modelId;
            SchemaObjectId = "-1";
            _list.Items.AddRange(schemaObjects.ToArray());
            var ok = new Button { Text = "OK", Dock = DockStyle.Bottom };
            var cancel = new Button { Text = "Cancel", Dock = DockStyle.Bottom, DialogResult = DialogResult.Cancel };
            ok.Click += (s, e) =>
            {
                if (_list.SelectedItem == null)
                    return;
                SchemaObjectId = ((SchemaObject)_list.SelectedItem).Id;
                DialogResult = DialogResult.OK;
            };
            Controls.AddRange(new Control[] { _list, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public FakeHttpContext Context { get; set; }

        public string SchemaObjectId { get; private set; }
    }
}
