/*
 * Runs a DevExpress wizard that imports circuit data from pasted JSON. The JSON holds
 * congregations, then one or more pages of persons, and the data ends up as a checkable tree of
 * circuit, circuit parts, congregations and persons. Person pages are inserted one at a time
 * before the tree page while the parsed page reports HasNextPage. Each page's JSON is parsed on
 * Next into prePersonsImportRoot, and the page's validating handler then merges it into
 * personsImportRoot. The tree is rebuilt from both roots every time its page is shown, writing
 * counts onto the model objects. Finish copies the bound object of every checked node into
 * AllCheckedNodes and sets DialogResult.OK.
 */
using CircuitManager.Helpers;
using CircuitManager.Models.Imports;
using DevExpress.Utils.Svg;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.TextEditController;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Design;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraSpellChecker;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList.StyleFormatConditions;
using DevExpress.XtraVerticalGrid;
using DevExpress.XtraWizard;
using System.Collections;
using System.Text.Json;

namespace CircuitManager.Forms
{
    public class ImportForm : XtraForm
    {
        private WizardControl wizardControl;
        private WizardPage welcomePage;
        private WizardPage congregationImportPage;
        private TreeList importTreeList;
        /// <summary>
        /// Persons merged from all accepted person pages; null until the first person page passes
        /// validation, unless the data constructor supplies it.
        /// </summary>
        private PersonsImportRoot? personsImportRoot;
        /// <summary>
        /// Last person page parsed by PreValidatingNextPage, held until PersonPage_PageValidating
        /// merges it into personsImportRoot.
        /// </summary>
        private PersonsImportRoot? prePersonsImportRoot;
        private CongregationImportRoot? congregationImportRoot;
        private WizardPage treeListPage;
        private System.ComponentModel.IContainer components = null;
        private DevExpress.Utils.SvgImageCollection treeImages;
        private PropertyGridControl propertyGridControl;
        /// <summary>
        /// Outcome of the latest person-page parse: true with an empty message when accepted,
        /// otherwise false with the message PersonPage_PageValidating shows; starts as (false,
        /// null).
        /// </summary>
        private (bool, string?) pagePersonValidation;

        /// <summary>
        /// Filled only by WizardControl_FinishClick with the bound objects of checked nodes, so it
        /// mixes the circuit summary, circuit parts, congregations and persons.
        /// </summary>
        public List<object> AllCheckedNodes { get; set; } = new();

        public ImportForm()
        {
            InitializeComponent();
            // Runs after InitializeComponent because the tree list is built with treeImages, which
            // that method creates.
            InitializeComponents();
        }

        /// <summary>
        /// With the data already read from the Hub, the paste pages are skipped and the wizard
        /// opens on the tree page.
        /// </summary>
        public ImportForm(CongregationImportRoot congregationImportRoot, PersonsImportRoot personsImportRoot)
            : this()
        {
            this.congregationImportRoot = congregationImportRoot;
            this.personsImportRoot = personsImportRoot;
            // Both roots are assigned before this line because showing the tree page runs
            // PopulateTreeList over them.
            wizardControl.SelectedPage = treeListPage;
        }

        private void InitializeComponents()
        {
            Text = "Importação de Dados do Circuito";
            Width = 1000;
            Height = 600;
            WindowState = FormWindowState.Maximized;

            wizardControl = new WizardControl
            {
                Dock = DockStyle.Fill,
                FinishText = "&Importar",
            };
            wizardControl.NextClick += WizardControl_NextClick;
            wizardControl.SelectedPageChanged += WizardControl_SelectedPageChanged;
            wizardControl.FinishClick += WizardControl_FinishClick;
            // Cancel closes without setting DialogResult.OK, so AllCheckedNodes stays empty.
            wizardControl.CancelClick += (s, e) => { Close(); };

            welcomePage = PageFactory.CreateWelcomePage();
            congregationImportPage = PageFactory.CreateCongregationImportPage();
            congregationImportPage.PageValidating += CongregationImportPage_PageValidating;

            importTreeList = ControlFactory.CreateTreeList(treeImages);
            // A check click cascades to the node's descendants and recomputes its ancestors; see
            // treeCheckAll.
            importTreeList.BeforeCheckNode += new CheckNodeEventHandler(treeCheckAll);
            importTreeList.FocusedNodeChanged += new FocusedNodeChangedEventHandler(treeSelected);

            propertyGridControl = ControlFactory.CreatePropertyGrid(importTreeList);
            treeListPage = PageFactory.CreateTreeListPage(importTreeList, propertyGridControl);

            // Only these three pages exist at start; LoadPersonPages inserts each person page just
            // before treeListPage, so the tree page stays last.
            wizardControl.Pages.AddRange(new BaseWizardPage[]
            {
                welcomePage,
                congregationImportPage,
                treeListPage
            });

            wizardControl.Dock = DockStyle.Fill;
            // This later assignment replaces the "&Importar" text set in the initializer above.
            wizardControl.FinishText = "Importar";

            Controls.Add(wizardControl);
        }

        private void WizardControl_SelectedPageChanged(object? sender, DevExpress.XtraWizard.WizardPageChangedEventArgs e)
        {
            if (e.Page == treeListPage)
            {
                // PopulateTreeList appends every node from scratch, so clearing first keeps a
                // return visit to the page from duplicating the tree.
                importTreeList.ClearNodes();
                PopulateTreeList();
            }
        }

        private void WizardControl_FinishClick(object? sender, System.ComponentModel.CancelEventArgs e)
        {
            AllCheckedNodes?.Clear();

            var allNodes = importTreeList.GetAllCheckedNodes().ToList();

            foreach (var node in allNodes)
            {
                // Each node was appended with an object[] of caption and model object; the record
                // comes back as an ArrayList, so index 1 is the model object.
                var dataRecord = importTreeList.GetDataRecordByNode(node) as ArrayList;

                object dataObject = dataRecord[1];

                AllCheckedNodes.Add(dataObject!);
            }
            // A caller that sees DialogResult.OK can then read AllCheckedNodes.
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Looks only at direct children and only at the Checked state, so an indeterminate child
        /// does not count.
        /// </summary>
        private bool AnyChildIsChecked(TreeListNode node)
        {
            foreach (TreeListNode child in node.Nodes)
            {
                if (child.CheckState == CheckState.Checked)
                    return true;
            }
            return false;
        }

        private void treeSelected(object? sender, FocusedNodeChangedEventArgs e)
        {
            // if a node is selected then show its data object
            if (e.Node != null)
            {
                object dataRecord = importTreeList.GetDataRecordByNode(e.Node);
                propertyGridControl.SelectedObject = (dataRecord as ArrayList)[1];
            }
        }

        // Handling the treeCheckAll  
        private void treeCheckAll(object? sender, CheckNodeEventArgs e)
        {
            // Uses the state before the click: a checked node is unchecked with its whole subtree,
            // and an unchecked one is checked with it.
            TreeListNode node = e.Node;

            // This condition using to uncheck, if when node is already check state 
            if (e.Node.Checked)
            {
                e.Node.UncheckAll();
            }
            else
            {
                e.Node.CheckAll();
            }

            // Parent child selected node
            while (node.ParentNode != null)
            {
                // Ancestors are updated bottom-up, so each parent sees its child already updated.
                // For example, unchecking the only checked person of a congregation unchecks that
                // congregation, and then its part if no other congregation under it is checked.
                node = node.ParentNode;
                node.CheckState = AnyChildIsChecked(node) ? CheckState.Checked : CheckState.Unchecked;
            }
        }

        private void WizardControl_NextClick(object? sender, DevExpress.XtraWizard.WizardCommandButtonClickEventArgs e)
        {
            // The welcome page just uses the wizard's default move to the congregation page.
            if (wizardControl.SelectedPage == welcomePage)
            {
                return;
            }

            if (e.Page.GetType() == typeof(PersonImportPage))
            {
                // PersonPage_PageValidating reads the result stored here and rejects the page when
                // it is false, so no page is inserted on a failed parse.
                PreValidatingNextPage(e.Page as PersonImportPage);

                if (!pagePersonValidation.Item1)
                {
                    return;
                }
            }

            //Load blank person page
            var nextIsTree = wizardControl.Pages.IndexOf(treeListPage) == wizardControl.Pages.IndexOf(e.Page) + 1;
            // A new person page is added when the current page sits just before the tree page and
            // either it is a person page whose parsed data has HasNextPage, or it is another page
            // while no persons are loaded. For example, the congregation page under the default
            // constructor has personsImportRoot null, so the first person page is inserted.
            if (nextIsTree && (e.Page.GetType() == typeof(PersonImportPage) ? prePersonsImportRoot.HasNextPage : personsImportRoot == null))
            {
                LoadPersonPages();
                return;
            }

            // An earlier person page, reached with Back, jumps straight to the tree page instead
            // of walking through the later person pages; Handled stops the default move.
            if (e.Page.GetType() == typeof(PersonImportPage) && !nextIsTree)
            {
                wizardControl.SelectedPage = treeListPage;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Builds four levels, each node carrying caption and model object, and stores the counts
        /// on the model objects so the property grid shows them when a node is focused.
        /// </summary>
        private void PopulateTreeList()
        {
            try
            {
                var circuit = new CircuitImport();
                circuit.Parts = congregationImportRoot.CircuitParts.Count();
                circuit.Congregations = congregationImportRoot.Congregations.Count();
                circuit.Elders = personsImportRoot.Persons.Count(c => c.SpiritualStatus == "elder");
                circuit.Servants = personsImportRoot.Persons.Count(c => c.SpiritualStatus == "ministerialServant");
                circuit.Persons = personsImportRoot.Persons.Count();

                var rootNode = importTreeList.AppendNode(new object[] { "Circuito", circuit }, null);
                SetImageNode(rootNode, 0);

                foreach (var circuitPart in congregationImportRoot.CircuitParts)
                {
                    var partNode = importTreeList.AppendNode(new object[] { circuitPart.Name, circuitPart }, rootNode);
                    SetImageNode(partNode, 1);

                    circuitPart.Congregations = congregationImportRoot.Congregations.Count(c =>
                                                c.CircuitPartGuid == circuitPart.CircuitPartGuid);
                    // A person is tied to a part through its congregation. A person whose
                    // CongregationGuid matches no congregation makes FirstOrDefault return null,
                    // the dereference throws, and the catch shows the message with the tree only
                    // partly built.
                    circuitPart.Elders = personsImportRoot.Persons.Count(c =>
                                         c.SpiritualStatus == "elder" &&
                                         congregationImportRoot.Congregations.FirstOrDefault(f => f.CongregationGuid == c.CongregationGuid)!.CircuitPartGuid == circuitPart.CircuitPartGuid);
                    circuitPart.Servants = personsImportRoot.Persons.Count(c => c.SpiritualStatus == "ministerialServant" &&
                                                                  congregationImportRoot.Congregations.FirstOrDefault(f => f.CongregationGuid == c.CongregationGuid)!.CircuitPartGuid == circuitPart.CircuitPartGuid);
                    circuitPart.Persons = personsImportRoot.Persons.Count(c => congregationImportRoot.Congregations.FirstOrDefault(f => f.CongregationGuid == c.CongregationGuid)!.CircuitPartGuid == circuitPart.CircuitPartGuid);

                    foreach (var congregation in congregationImportRoot.Congregations.Where(c => c.CircuitPartGuid == circuitPart.CircuitPartGuid))
                    {
                        var congNode = importTreeList.AppendNode(new object[] { congregation.Name, congregation }, partNode);
                        SetImageNode(congNode, 2);

                        // Coordinator and Secretary become null when no person has the referenced
                        // guid.
                        congregation.Coordinator = personsImportRoot.Persons.FirstOrDefault(f => f.PersonGuid == congregation.CoordinatorPersonGuid)?.DisplayName;
                        congregation.Secretary = personsImportRoot.Persons.FirstOrDefault(f => f.PersonGuid == congregation.SecretaryPersonGuid)?.DisplayName;
                        congregation.Elders = personsImportRoot.Persons.Count(c => c.SpiritualStatus == "elder" && c.CongregationGuid == congregation.CongregationGuid);
                        congregation.Servants = personsImportRoot.Persons.Count(c => c.SpiritualStatus == "ministerialServant" && c.CongregationGuid == congregation.CongregationGuid);
                        congregation.Persons = personsImportRoot.Persons.Count(c => c.CongregationGuid == congregation.CongregationGuid);

                        foreach (var person in personsImportRoot.Persons.Where(p => p.CongregationGuid == congregation.CongregationGuid))
                        {
                            var personNode = importTreeList.AppendNode(new object[] { person.DisplayName, person }, congNode);
                            SetImageNode(personNode, GetImageIndex(person));
                        }
                    }
                }

                // Every node starts checked, so Finish imports everything unless the user unchecks
                // nodes.
                rootNode.CheckAll();
                importTreeList.ExpandAll();
            }
            catch (Exception ex)
            {
                // A null congregationImportRoot or personsImportRoot also ends here as an
                // exception message.
                XtraMessageBox.Show(ex.Message, "Erro ao estruturar os dados", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Only the state image is shown; -1 clears the regular and selected images. Indices follow
        /// the order of the Add calls in InitializeComponent: 0 circuit, 1 part, 2 congregation.
        /// </summary>
        private static void SetImageNode(TreeListNode node, int stateImage)
        {
            node.ImageIndex = -1;
            node.SelectImageIndex = -1;
            node.StateImageIndex = stateImage;
        }

        /// <summary>
        /// Spiritual status is tested before gender, so an elder gets 3 whatever the gender. A male
        /// with neither status gets 5 and a female gets 6, while null or unmatched values fall back
        /// to 3.
        /// </summary>
        private int GetImageIndex(PersonImport? person)
        {
            if (person == null)
                return 3;

            if (person.SpiritualStatus == "elder")
                return 3;

            if (person.SpiritualStatus == "ministerialServant")
                return 4;

            if (person.Gender == "male")
                return 5;

            if (person.Gender == "female")
                return 6;

            return 3;
        }

        private void LoadPersonPages()
        {
            var pageNext = PageFactory.CreatePersonImportPage();
            pageNext.PageValidating += PersonPage_PageValidating;
            // The page goes right before treeListPage, so repeated calls chain person pages in the
            // order they were added.
            wizardControl.Pages.Insert(wizardControl.Pages.IndexOf(treeListPage), pageNext);
        }

        /// <summary>
        /// Keeps the wizard on the page by setting Valid to false when the JSON is malformed,
        /// deserializes to null, or holds no congregations.
        /// </summary>
        private void CongregationImportPage_PageValidating(object? sender, DevExpress.XtraWizard.WizardPageValidatingEventArgs e)
        {
            try
            {
                var page = sender as ImportPage;
                congregationImportRoot = JsonSerializer.Deserialize<CongregationImportRoot>(page.JsonValue);

                if (congregationImportRoot == null || congregationImportRoot.Congregations.Count == 0)
                {
                    throw new Exception($"O arquivo JSON das congregações não trouxe nenhum dado. \r\n" +
                        $"Por favor verifique!");
                }
            }
            catch (Exception ex)
            {
                e.Valid = false;
                XtraMessageBox.Show(ex.Message, "Erro na importação dos dados das congregações", MessageBoxButtons.OK, MessageBoxIcon.Error);

                return;
            }
        }

        /// <summary>
        /// Merges prePersonsImportRoot: the first accepted page becomes personsImportRoot, and
        /// later pages add only persons whose PersonGuid is not yet present, so resubmitting a page
        /// adds nothing. HasNextPage follows the latest page.
        /// </summary>
        private void PersonPage_PageValidating(object? sender, DevExpress.XtraWizard.WizardPageValidatingEventArgs e)
        {
            try
            {
                if (!pagePersonValidation.Item1)
                {
                    throw new Exception(pagePersonValidation.Item2);
                }

                if (personsImportRoot == null)
                {
                    personsImportRoot = prePersonsImportRoot;
                }
                else
                {
                    personsImportRoot.Persons.AddRange(prePersonsImportRoot.Persons.Where(p => !personsImportRoot.Persons.Any(m => m.PersonGuid == p.PersonGuid)).ToList());
                    personsImportRoot.HasNextPage = prePersonsImportRoot.HasNextPage;
                }
            }
            catch (Exception ex)
            {
                e.Valid = false;
                XtraMessageBox.Show(ex.Message, "Erro ao validar os dados das pessoas", MessageBoxButtons.OK, MessageBoxIcon.Error);

                return;
            }
        }

        /// <summary>
        /// Never throws: every exception becomes a false result carrying its message. Only on
        /// success does prePersonsImportRoot receive the parsed page, so a rejected page leaves the
        /// previous parse in place.
        /// </summary>
        private void PreValidatingNextPage(ImportPage? page)
        {
            try
            {
                var preData = JsonSerializer.Deserialize<PersonsImportRoot>(page.JsonValue);

                if (preData == null || preData.Persons.Count == 0)
                {
                    pagePersonValidation = (false, $"O arquivo JSON das pessoas do circuito não trouxe nenhum dado. \r\n" +
                        $"Por favor verifique!"); ;
                    return;
                }

                if (!preData.HasNextPage)
                {
                    // On the final page the persons merged so far plus this page must equal
                    // TotalCount. For example, 120 merged and 30 here pass only when TotalCount is
                    // 150. When nothing has been merged yet, only this page's persons are compared
                    // with TotalCount; persons of this page merged on an earlier pass count once.
                    if ((personsImportRoot?.Persons?.Count(p => !preData.Persons.Any(m => m.PersonGuid == p.PersonGuid)) ?? 0) + preData.Persons.Count != preData.TotalCount)
                    {
                        pagePersonValidation = (false, "O total de pessoas importadas está incorreto. \r\n" +
                            $"Por favor, verifique se não há mais pessoas a serem carregadas e tente novamente.");
                        return;
                    }
                }

                pagePersonValidation = (true, "");
                prePersonsImportRoot = preData;


            }
            catch (Exception ex)
            {
                pagePersonValidation = (false, ex.Message);
                return;
            }
        }

        /// <summary>
        /// Creates treeImages; the order of its Add calls fixes indices 0 to 6 used by SetImageNode
        /// and GetImageIndex. The small ClientSize only matters when the form is not maximized.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImportForm));
            treeImages = new DevExpress.Utils.SvgImageCollection(components);
            ((System.ComponentModel.ISupportInitialize)(treeImages)).BeginInit();
            SuspendLayout();
            // 
            // treeImages
            // 
            treeImages.Add("curcuit", "image://svgimages/business objects/bo_statemachine.svg");
            treeImages.Add("part", "image://svgimages/spreadsheet/3signs.svg");
            treeImages.Add("congregation", "image://svgimages/business objects/bo_address.svg");
            treeImages.Add("elder", "image://svgimages/business objects/bo_lead.svg");
            treeImages.Add("ministerialServant", "image://svgimages/business objects/bo_person.svg");
            treeImages.Add("brother", "image://svgimages/business objects/bo_customer.svg");
            treeImages.Add("system", "image://svgimages/icon builder/business_businesswoman.svg");
            // 
            // ImportForm
            // 
            Appearance.Options.UseFont = true;
            ClientSize = new Size(538, 272);
            IconOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)resources.GetObject("ImportWizardForm.IconOptions.SvgImage"));
            Name = "ImportForm";
            StartPosition = FormStartPosition.CenterScreen;
            WindowState = FormWindowState.Maximized;
            ((System.ComponentModel.ISupportInitialize)(treeImages)).EndInit();
            ResumeLayout(false);

        }
    }
}
