using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using CommonUtils;
using Form = System.Windows.Forms.Form;

namespace ObvoLia
{
    /// <summary>
    /// The Code Tracker's modeless window, one at a time: choose a category or stored setting and
    /// a classification mode, then Run classifies and numbers its elements and lists them in the
    /// grid. The window is modeless, so Run only raises an external event; the model is read and
    /// changed in CodeUIRequestHandler.Execute, which Revit calls in its API context.
    /// </summary>
    public class CodeUI : Form
    {
        private static CodeUI _dialog;

        private readonly CodeUIRequestHandler handler;
        private readonly ExternalEvent exEvent;
        /// <summary>
        /// Stored settings read when the window opened, to show which setting a choice uses; the
        /// run reads them again.
        /// </summary>
        private readonly IDictionary<string, CodeTrackerStorageEx> storedSettings;
        private bool busy;

        internal readonly ComboBox cbCategoryItem = new ComboBox { Name = "cbCategoryItem", DropDownStyle = ComboBoxStyle.DropDownList, Width = 260 };
        internal readonly ComboBox cbClassificationMode = new ComboBox { Name = "cbClassificationMode", DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
        internal readonly CheckBox chkResetAll = new CheckBox { Name = "chkResetAll", Text = "Reset all", AutoSize = true };
        internal readonly Button btnRun = new Button { Name = "btnRun", Text = "Run" };
        internal readonly Button btnClose = new Button { Name = "btnClose", Text = "Close" };
        /// <summary>
        /// The name of the stored setting the run uses (TFMCore sets it).
        /// </summary>
        public readonly Label lbSettingsName = new Label { Name = "lbSettingsName", AutoSize = true };
        public readonly DataGridView dataGridView1 = new DataGridView { Name = "dataGridView1", Dock = DockStyle.Fill };

        /// <summary>
        /// Gives the open window, or null when none is open.
        /// </summary>
        public static CodeUI Dialog()
        {
            return _dialog != null && !_dialog.IsDisposed ? _dialog : null;
        }

        /// <summary>
        /// Makes the window for the active document, or gives the one already open.
        /// </summary>
        public static CodeUI Dialog(UIApplication uiapp)
        {
            if (Dialog() == null)
            {
                _dialog = new CodeUI(uiapp);
            }
            return _dialog;
        }

        private CodeUI(UIApplication uiapp)
        {
            Name = "CodeUI";
            Text = "Code Tracker";
            Width = 1000;
            Height = 600;
            StartPosition = FormStartPosition.CenterScreen;

            handler = new CodeUIRequestHandler(this);
            exEvent = ExternalEvent.Create(handler);

            BuildLayout();

            Document doc = uiapp.ActiveUIDocument.Document;
            if (!CodeTrackerStorageEx.GetAllSettings(doc, out storedSettings))
            {
                storedSettings = new Dictionary<string, CodeTrackerStorageEx>();
            }
            foreach (var item in GetCategoryItems(doc, storedSettings))
            {
                cbCategoryItem.Items.Add(item);
            }
            if (cbCategoryItem.Items.Count > 0)
            {
                cbCategoryItem.SelectedIndex = 0;
            }
            foreach (ClassificationMode mode in Enum.GetValues(typeof(ClassificationMode)))
            {
                cbClassificationMode.Items.Add(mode);
            }
            // Rule sets first, built-in detection for what they leave open.
            cbClassificationMode.SelectedItem = ClassificationMode.Ludicrous;
            ShowSettingsName();

            cbCategoryItem.SelectedIndexChanged += (sender, e) => ShowSettingsName();
            btnRun.Click += (sender, e) => MakeRequest(RequestId.Run);
            btnClose.Click += (sender, e) => Close();
            dataGridView1.SelectionChanged += (sender, e) =>
                SelectedRows = dataGridView1.SelectedRows.Cast<DataGridViewRow>().ToList();
            // A run works on the grid; the window stays until it is done.
            FormClosing += (sender, e) => e.Cancel = busy && e.CloseReason == CloseReason.UserClosing;
            FormClosed += (sender, e) =>
            {
                exEvent.Dispose();
                if (_dialog == this)
                {
                    _dialog = null;
                }
            };
        }

        /// <summary>
        /// The chosen category or stored setting; a value not in the list is added and chosen.
        /// </summary>
        public CategoryItem CategoryItem
        {
            get => cbCategoryItem.SelectedItem as CategoryItem;
            set
            {
                var item = cbCategoryItem.Items.OfType<CategoryItem>().FirstOrDefault(t => value != null && t.Name == value.Name);
                if (item == null && value != null)
                {
                    cbCategoryItem.Items.Add(value);
                    item = value;
                }
                cbCategoryItem.SelectedItem = item;
            }
        }

        public ClassificationMode ClassificationMode
        {
            get => cbClassificationMode.SelectedItem is ClassificationMode mode ? mode : ClassificationMode.Ludicrous;
            set => cbClassificationMode.SelectedItem = value;
        }

        /// <summary>
        /// Numbers are given again instead of keeping the stored ones.
        /// </summary>
        public bool ResetAll
        {
            get => chkResetAll.Checked;
            set => chkResetAll.Checked = value;
        }

        /// <summary>
        /// The grid rows the user selected.
        /// </summary>
        public List<DataGridViewRow> SelectedRows { get; set; } = new List<DataGridViewRow>();

        /// <summary>
        /// The setting the run uses, as TFMCore picks it (see LoadSettings).
        /// </summary>
        public CodeTrackerStorageEx Settings { get; set; }

        /// <summary>
        /// Revit's main window is no managed control; Mono's Form.Show(owner) fails on such a
        /// handle, so there the window is shown without owner.
        /// </summary>
        public new void Show(IWin32Window owner)
        {
            bool isMono = Type.GetType("Mono.Runtime") != null;
            if (owner == null || owner.Handle == IntPtr.Zero || (isMono && Control.FromHandle(owner.Handle) == null))
            {
                base.Show();
            }
            else
            {
                base.Show(owner);
            }
        }

        /// <summary>
        /// Reads the stored settings again and picks the one TFMCore uses: the setting stored under
        /// the chosen item's name, else the global setting pointed at the chosen item. Settings is
        /// null when none is stored. Called from the request handler.
        /// </summary>
        internal bool LoadSettings(Document doc)
        {
            Settings = null;
            var item = CategoryItem;
            if (item == null || !CodeTrackerStorageEx.GetAllSettings(doc, out var settings))
            {
                return false;
            }
            if (settings.TryGetValue(item.Name, out var own))
            {
                Settings = own;
            }
            else if (settings.TryGetValue(CodeTrackerUtils._Global, out var global))
            {
                global.CategoryItem = item;
                Settings = global;
            }
            return Settings != null;
        }

        /// <summary>
        /// Passes the request to the handler and raises the event; the window takes no new request
        /// until the handler is done (WakeUp).
        /// </summary>
        internal void MakeRequest(RequestId request)
        {
            if (busy)
            {
                return;
            }
            handler.Request.Make(request);
            var result = exEvent.Raise();
            if (result == ExternalEventRequest.Accepted || result == ExternalEventRequest.Pending)
            {
                DozeOff();
            }
        }

        /// <summary>
        /// Called by the handler when the request is done.
        /// </summary>
        internal void WakeUp()
        {
            busy = false;
            EnableCommands(true);
        }

        private void DozeOff()
        {
            busy = true;
            EnableCommands(false);
        }

        private void EnableCommands(bool enabled)
        {
            if (IsDisposed)
            {
                return;
            }
            cbCategoryItem.Enabled = enabled;
            cbClassificationMode.Enabled = enabled;
            chkResetAll.Enabled = enabled;
            btnRun.Enabled = enabled;
            btnClose.Enabled = enabled;
        }

        private void ShowSettingsName()
        {
            var item = CategoryItem;
            if (item == null)
            {
                lbSettingsName.Text = string.Empty;
                return;
            }
            lbSettingsName.Text = storedSettings.ContainsKey(item.Name) ? item.Name : CodeTrackerUtils._Global;
        }

        /// <summary>
        /// The stored settings (but the global one) by their category item, then the valid
        /// categories that have elements in the model and no setting of the same name.
        /// </summary>
        private static List<CategoryItem> GetCategoryItems(Document doc, IDictionary<string, CodeTrackerStorageEx> settings)
        {
            var items = new List<CategoryItem>();
            foreach (var kvp in settings.Where(t => t.Key != CodeTrackerUtils._Global).OrderBy(t => t.Key))
            {
                var item = kvp.Value.CategoryItem ?? new CategoryItem { SelectionId = -1 };
                // TFMCore finds the setting by the item's name, so it is the key.
                item.Name = kvp.Key;
                items.Add(item);
            }

            var categories = new FilteredElementCollector(doc)
                .WhereElementIsNotElementType()
                .WherePasses(new ElementMulticategoryFilter(CodeTrackerUtils.ValidCategories))
                .Where(t => t.Category != null)
                .Select(t => t.Category)
                .GroupBy(t => t.Id.IntegerValue)
                .Select(g => g.First())
                .Where(t => !CodeTrackerUtils.ExcludedInDropDowns.Contains(t.Id))
                .OrderBy(t => t.Name);
            foreach (var category in categories)
            {
                if (items.Any(t => t.Name == category.Name))
                {
                    continue;
                }
                items.Add(new CategoryItem { Name = category.Name, SelectionId = category.Id.IntegerValue });
            }
            return items;
        }

        private void BuildLayout()
        {
            dataGridView1.AllowUserToAddRows = false;
            dataGridView1.AllowUserToDeleteRows = false;
            // The grid shows the result; edits are not written back, so cells are not edited.
            dataGridView1.EditMode = DataGridViewEditMode.EditProgrammatically;
            dataGridView1.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            dataGridView1.RowHeadersVisible = false;
            // TFMCore finds the columns by name and fills the cells in this order.
            AddColumn("cType", "Element", 200);
            AddColumn("cRefString", "Reference", 200);
            AddColumn("cRefPriSysClass", "System (NS 3451)", 90);
            AddColumn("cRefPriSysNo1", "System No. 1", 70);
            AddColumn("cRefPriSysNo2", "System No. 2", 70);
            AddColumn("cRefCompOccNo", "Occurrence No.", 70);
            AddColumn("cRefCompClass", "Component (NS 3457)", 90);
            AddColumn("cRefCompTypeNo1", "Type No. 1", 70);
            AddColumn("cRefCompTypeNo2", "Type No. 2", 70);

            var top = new FlowLayoutPanel { Name = "pnlTop", Dock = DockStyle.Top, Height = 36, Padding = new Padding(4), WrapContents = false };
            top.Controls.Add(new Label { Text = "Category / setting:", AutoSize = true, Margin = new Padding(3, 7, 3, 3) });
            top.Controls.Add(cbCategoryItem);
            top.Controls.Add(new Label { Text = "Classification:", AutoSize = true, Margin = new Padding(9, 7, 3, 3) });
            top.Controls.Add(cbClassificationMode);
            chkResetAll.Margin = new Padding(9, 5, 3, 3);
            top.Controls.Add(chkResetAll);
            top.Controls.Add(btnRun);

            var bottom = new FlowLayoutPanel { Name = "pnlBottom", Dock = DockStyle.Bottom, Height = 34, Padding = new Padding(4) };
            bottom.Controls.Add(new Label { Text = "Setting used:", AutoSize = true, Margin = new Padding(3, 7, 3, 3) });
            lbSettingsName.Margin = new Padding(3, 7, 3, 3);
            bottom.Controls.Add(lbSettingsName);
            bottom.Controls.Add(btnClose);

            Controls.Add(dataGridView1);
            Controls.Add(top);
            Controls.Add(bottom);
        }

        private void AddColumn(string name, string header, int width)
        {
            dataGridView1.Columns.Add(new DataGridViewTextBoxColumn
            {
                Name = name,
                HeaderText = header,
                MinimumWidth = 40,
                FillWeight = width,
                SortMode = DataGridViewColumnSortMode.Automatic,
            });
        }
    }

    /// <summary>
    /// Runs the Code Tracker window's requests when Revit calls it in its API context: Run reads the
    /// chosen setting, checks the run with TFMCore and classifies and numbers the elements.
    /// </summary>
    public class CodeUIRequestHandler : IExternalEventHandler
    {
        private readonly CodeUI form;

        public CodeUIRequestHandler(CodeUI form)
        {
            this.form = form;
        }

        /// <summary>
        /// The request the window made last.
        /// </summary>
        public RequestInterlocker Request { get; } = new RequestInterlocker();

        public string GetName() => "Code Tracker";

        public void Execute(UIApplication app)
        {
            try
            {
                switch (Request.Take())
                {
                    case RequestId.Run:
                        Run(app);
                        break;
                    case RequestId.None:
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Code Tracker");
            }
            finally
            {
                form.WakeUp();
            }
        }

        private void Run(UIApplication app)
        {
            if (form.IsDisposed || app.ActiveUIDocument == null)
            {
                return;
            }
            if (form.CategoryItem == null)
            {
                MessageBox.Show("Choose a category or setting first.", "Code Tracker");
                return;
            }
            var uidoc = app.ActiveUIDocument;
            Document doc = uidoc.Document;
            // Without stored settings Settings stays null; TFMCore then fails in CanExecute and the
            // handler shows what failed.
            form.LoadSettings(doc);
            // TFMCore.Execute shows its own progress window; this one is only handed over.
            using var progress = new ProgressDialog("Code Tracker", string.Empty, 0, 1, 100, false, true);
            var core = new TFMCore(uidoc, form, progress);
            if (core.CanExecute())
            {
                core.Execute(new TFMVirtualNumbering(doc, form.Settings));
            }
        }
    }
}
