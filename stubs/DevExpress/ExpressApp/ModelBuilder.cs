// Stand-in for DevExpress XAF (the model generators): builds the application model from the business classes' attributes
// and then applies the differences kept in Model.xafml beside the exe (title, navigation items, custom views).
using System.Reflection;
using System.Xml.Linq;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.Persistent.Base;

namespace DevExpress.ExpressApp
{
    public static class ModelBuilder
    {
        public static string DifferencesFile { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Model.xafml");

        public static IModelApplication Build(XafApplication application)
        {
            foreach (Type tipo in application.Modules.Select(m => m.GetType().Assembly).Concat(application.ControllerAssemblies).Distinct().SelectMany(SafeTypes))
            {
                if (tipo.GetCustomAttribute<ViewItemAttribute>() is ViewItemAttribute vi)
                {
                    ViewFactory.ViewItemTypes[vi.ModelNodeType] = tipo;
                }
                if (typeof(IModelExtender).IsAssignableFrom(tipo) && !tipo.IsAbstract && tipo.GetConstructor(Type.EmptyTypes) != null)
                {
                    var extensores = new ModelInterfaceExtenders();
                    ((IModelExtender)Activator.CreateInstance(tipo)).ExtendModelInterfaces(extensores);
                    foreach (var (alvo, extensao) in extensores.Extensions)
                    {
                        ModelNodeFactory.Extend(alvo, extensao);
                    }
                }
            }
            ModelNodeFactory.Extend(typeof(IModelApplication), typeof(IModelApplicationNavigationItems));
            var app = (ModelNode)ModelNodeFactory.Create(typeof(IModelApplication), null, "Application");
            var modelo = (IModelApplication)app;
            modelo.Title = application.ApplicationName;
            var classes = application.Modules.Select(m => m.GetType().Assembly).Distinct().SelectMany(SafeTypes)
                .Where(t => t.IsClass && !t.IsAbstract && (typeof(DevExpress.Xpo.IXPSimpleObject).IsAssignableFrom(t) && DevExpress.Xpo.Metadata.XPDictionary.Default.GetClassInfo(t).IsPersistent || t.IsDefined(typeof(DomainComponentAttribute), true)))
                .Concat(application.Modules.SelectMany(m => m.AdditionalExportedTypes)).Distinct().ToList();
            foreach (Type tipo in classes)
            {
                AddClass(modelo, tipo);
            }
            var atualizadores = application.ControllerAssemblies.SelectMany(SafeTypes)
                .Where(t => !t.IsAbstract && typeof(DevExpress.ExpressApp.Model.NodeGenerators.ModelNodesGeneratorUpdater<DevExpress.ExpressApp.Model.NodeGenerators.ModelBOModelMemberNodesGenerator>).IsAssignableFrom(t))
                .Select(t => (DevExpress.ExpressApp.Model.NodeGenerators.ModelNodesGeneratorUpdater<DevExpress.ExpressApp.Model.NodeGenerators.ModelBOModelMemberNodesGenerator>)Activator.CreateInstance(t)).ToList();
            foreach (IModelClass classe in modelo.BOModel)
            {
                atualizadores.ForEach(a => a.UpdateNode((ModelNode)classe.OwnMembers));
            }
            AddNavigation(modelo, classes);
            ApplyDifferences(modelo, DifferencesFile);
            return modelo;
        }

        private static IEnumerable<Type> SafeTypes(Assembly a)
        {
            try
            {
                return a.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        private static string Caption(System.Reflection.MemberInfo m) =>
            m.GetCustomAttribute<XafDisplayNameAttribute>(true)?.DisplayName ?? m.GetCustomAttribute<DisplayNameAttribute>(true)?.DisplayName ?? SplitName(m.Name);

        private static string SplitName(string nome) => System.Text.RegularExpressions.Regex.Replace(nome, "(?<=[a-z])(?=[A-Z])", " ");

        private static bool Visible(PropertyInfo p, bool detalhe)
        {
            if (p.GetCustomAttribute<BrowsableAttribute>(true)?.Browsable == false || p.GetIndexParameters().Length > 0)
            {
                return false;
            }
            HideInUI esconder = p.GetCustomAttribute<HideInUIAttribute>(true)?.Flags ?? HideInUI.None;
            if (detalhe)
            {
                return p.GetCustomAttribute<VisibleInDetailViewAttribute>(true)?.Value != false && (esconder & HideInUI.DetailViewEditor) == 0;
            }
            return p.GetCustomAttribute<VisibleInListViewAttribute>(true)?.Value != false && (esconder & HideInUI.ListViewColumn) == 0
                && !typeof(System.Collections.IList).IsAssignableFrom(p.PropertyType) && p.PropertyType != typeof(byte[]);
        }

        private static void AddClass(IModelApplication modelo, Type tipo)
        {
            ITypeInfo info = XafTypesInfo.Instance.FindTypeInfo(tipo);
            var classe = (ModelNode)((ModelNode)modelo.BOModel).AddNode(typeof(IModelClass), tipo.FullName);
            classe.SetValue("Name", tipo.FullName);
            classe.SetValue("TypeInfo", info);
            var imodel = (IModelClass)classe;
            imodel.Caption = Caption(tipo);
            imodel.ImageName = tipo.GetCustomAttribute<ImageNameAttribute>(true)?.ImageName;
            var propriedades = tipo.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0)
                .GroupBy(p => p.Name).Select(g => g.OrderByDescending(p => Profundidade(p.DeclaringType)).First()).OrderBy(p => Profundidade(p.DeclaringType)).ToList();
            foreach (PropertyInfo p in propriedades)
            {
                var membro = (ModelNode)((ModelNode)imodel.AllMembers).AddNode(typeof(IModelMember), p.Name);
                membro.SetValue("Name", p.Name);
                membro.SetValue("Type", p.PropertyType);
                membro.SetValue("MemberInfo", info.FindMember(p.Name));
                membro.SetValue("ModelClass", imodel);
                ((IModelMember)membro).Caption = Caption(p);
                foreach (ModelDefaultAttribute padrao in p.GetCustomAttributes<ModelDefaultAttribute>(true))
                {
                    membro.Valores[padrao.PropertyName] = padrao.PropertyValue;
                }
                if (p.DeclaringType == tipo)
                {
                    ((ModelNode)imodel.OwnMembers).Filhos.Add(membro);
                }
            }
            string nome = tipo.Name;
            var detalhe = (ModelNode)((ModelNode)modelo.Views).AddNode(typeof(IModelDetailView), nome + "_DetailView");
            var det = (IModelDetailView)detalhe;
            det.ModelClass = imodel;
            det.Caption = imodel.Caption;
            det.AllowEdit = det.AllowNew = det.AllowDelete = true;
            int indice = 0;
            foreach (PropertyInfo p in propriedades.Where(p => Visible(p, true)))
            {
                if (Expandido(p))
                {
                    // An aggregated reference shows its object's members in place (XAF's default in detail views), e.g. Endereco.CEP.
                    foreach (PropertyInfo membro in p.PropertyType.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(m => m.DeclaringType == p.PropertyType && Visible(m, true)))
                    {
                        var aninhado = (IModelPropertyEditor)((ModelNode)det.Items).AddNode(typeof(IModelPropertyEditor), p.Name + "." + membro.Name);
                        aninhado.PropertyName = p.Name + "." + membro.Name;
                        aninhado.Caption = Caption(membro);
                        aninhado.Index = indice++;
                        aninhado.AllowEdit = membro.CanWrite && membro.GetSetMethod() != null;
                    }
                    continue;
                }
                var item = (IModelPropertyEditor)((ModelNode)det.Items).AddNode(typeof(IModelPropertyEditor), p.Name);
                Preencher(item, imodel, p, indice++);
            }
            imodel.DefaultDetailView = det;
            foreach (string sufixo in new[] { "_ListView", "_LookupListView" })
            {
                var lista = (IModelListView)((ModelNode)modelo.Views).AddNode(typeof(IModelListView), nome + sufixo);
                lista.ModelClass = imodel;
                lista.Caption = imodel.Caption;
                lista.DetailView = det;
                lista.AllowEdit = false;
                lista.AllowNew = lista.AllowDelete = true;
                indice = 0;
                foreach (PropertyInfo p in propriedades.Where(p => Visible(p, false)).Where(p => sufixo == "_ListView" || p.GetCustomAttribute<VisibleInLookupListViewAttribute>(true)?.Value != false))
                {
                    var coluna = (IModelColumn)((ModelNode)lista.Columns).AddNode(typeof(IModelColumn), p.Name);
                    Preencher(coluna, imodel, p, indice++);
                }
                if (sufixo == "_ListView")
                {
                    imodel.DefaultListView = lista;
                }
                else
                {
                    imodel.DefaultLookupListView = lista;
                }
            }
        }

        private static bool Expandido(PropertyInfo p) =>
            p.IsDefined(typeof(DevExpress.Xpo.AggregatedAttribute), true) && typeof(DevExpress.Xpo.IXPSimpleObject).IsAssignableFrom(p.PropertyType)
            && (p.GetCustomAttribute<ExpandObjectMembersAttribute>(true)?.ExpandingMode ?? ExpandObjectMembers.InDetailView) is ExpandObjectMembers.InDetailView or ExpandObjectMembers.Always;

        private static int Profundidade(Type t)
        {
            int n = 0;
            for (; t != null; t = t.BaseType)
            {
                n++;
            }
            return n;
        }

        private static void Preencher(IModelMemberViewItem item, IModelClass classe, PropertyInfo p, int indice)
        {
            item.PropertyName = p.Name;
            item.Caption = Caption(p);
            item.Index = indice;
            ((ModelNode)item).SetValue("ModelMember", classe.AllMembers[p.Name]);
            item.AllowEdit = p.CanWrite && p.GetSetMethod() != null;
        }

        private static void AddNavigation(IModelApplication modelo, List<Type> classes)
        {
            var raiz = ((IModelApplicationNavigationItems)modelo).NavigationItems;
            foreach (Type tipo in classes)
            {
                var nav = tipo.GetCustomAttribute<NavigationItemAttribute>(true);
                bool padrao = tipo.IsDefined(typeof(DefaultClassOptionsAttribute), true);
                if (nav?.IsNavigationItem != true && !padrao)
                {
                    continue;
                }
                IModelNavigationItems itens = raiz.Items;
                IModelNavigationItem noGrupo = null;
                foreach (string grupo in (nav?.GroupName ?? "Default").Split('/'))
                {
                    noGrupo = itens[grupo] ?? Novo(itens, grupo, grupo, null);
                    itens = noGrupo.Items;
                }
                var lista = modelo.Views[tipo.Name + "_ListView"];
                Novo(noGrupo.Items, lista.Id, lista.Caption, tipo.GetCustomAttribute<ImageNameAttribute>(true)?.ImageName).View = lista;
            }
        }

        private static IModelNavigationItem Novo(IModelNavigationItems itens, string id, string caption, string imagem)
        {
            var item = (IModelNavigationItem)((ModelNode)itens).AddNode(typeof(IModelNavigationItem), id);
            item.Caption = caption;
            item.ImageName = imagem;
            item.Index = itens.Count;
            return item;
        }

        /// <summary>Applies Model.xafml: Application attributes, NavigationItems (Item elements, nested), Views (DashboardView with items by their model node name) and member settings.</summary>
        public static void ApplyDifferences(IModelApplication modelo, string arquivo)
        {
            if (!File.Exists(arquivo))
            {
                return;
            }
            XElement raiz = XDocument.Load(arquivo).Root;
            foreach (XAttribute a in raiz.Attributes())
            {
                ((ModelNode)modelo).SetValue(a.Name.LocalName, a.Value);
            }
            XElement views = raiz.Element("Views");
            foreach (XElement v in views?.Elements() ?? Enumerable.Empty<XElement>())
            {
                string id = (string)v.Attribute("Id");
                IModelView existente = modelo.Views[id];
                if (v.Name.LocalName == "DashboardView")
                {
                    var painel = (IModelDashboardView)(existente ?? ((ModelNode)modelo.Views).AddNode(typeof(IModelDashboardView), id));
                    painel.Caption = (string)v.Attribute("Caption") ?? painel.Caption;
                    painel.ImageName = (string)v.Attribute("ImageName") ?? painel.ImageName;
                    foreach (XElement item in v.Element("Items")?.Elements() ?? Enumerable.Empty<XElement>())
                    {
                        Type noTipo = ViewFactory.ViewItemTypes.Keys.FirstOrDefault(k => k.Name == "IModel" + item.Name.LocalName)
                            ?? typeof(IModelViewItem).Assembly.GetType("DevExpress.ExpressApp.Model.IModel" + item.Name.LocalName) ?? typeof(IModelViewItem);
                        var no = (ModelNode)((ModelNode)painel.Items).AddNode(noTipo, (string)item.Attribute("Id"));
                        Atribuir(no, noTipo, item);
                    }
                }
                else if (existente == null && v.Name.LocalName is "DetailView" or "ListView" && (string)v.Attribute("ModelClass") is string nomeClasse)
                {
                    // A view of its own over a class (the program's extra views): the class's items, this view's id.
                    var novo = (IModelObjectView)((ModelNode)modelo.Views).AddNode(v.Name.LocalName == "DetailView" ? typeof(IModelDetailView) : typeof(IModelListView), id);
                    novo.ModelClass = modelo.BOModel[nomeClasse];
                    novo.Caption = (string)v.Attribute("Caption") ?? novo.ModelClass?.Caption;
                    novo.AllowEdit = novo is IModelDetailView;
                    novo.AllowNew = novo.AllowDelete = true;
                    // The class's own items or columns come along.
                    ModelNode origem = novo is IModelListView ? (ModelNode)novo.ModelClass.DefaultListView?.Columns : (ModelNode)novo.ModelClass.DefaultDetailView?.Items;
                    ModelNode destino = novo is IModelListView nl ? (ModelNode)nl.Columns : (ModelNode)((IModelDetailView)novo).Items;
                    foreach (ModelNode item in origem?.Nodes ?? Enumerable.Empty<ModelNode>())
                    {
                        var copia = (ModelNode)destino.AddNode(item.NodeType, item.Id);
                        foreach (var par in item.Valores.Where(p => !p.Key.StartsWith("@")))
                        {
                            copia.Valores[par.Key] = par.Value;
                        }
                    }
                    if (novo is IModelListView nova)
                    {
                        nova.DetailView = novo.ModelClass.DefaultDetailView;
                        nova.Criteria = (string)v.Attribute("Criteria");
                    }
                }
                else if (existente != null)
                {
                    Atribuir((ModelNode)existente, existente.GetType(), v);
                    if (existente is IModelCompositeView composta && v.Element("Items") is XElement itens)
                    {
                        foreach (XElement item in itens.Elements())
                        {
                            var no = (ModelNode)composta.Items[(string)item.Attribute("Id")];
                            if (no == null)
                            {
                                Type noTipo = typeof(IModelViewItem).Assembly.GetType("DevExpress.ExpressApp.Model.IModel" + item.Name.LocalName) ?? typeof(IModelViewItem);
                                no = (ModelNode)((ModelNode)composta.Items).AddNode(noTipo, (string)item.Attribute("Id"));
                            }
                            Atribuir(no, no.NodeType, item);
                        }
                        var ordenados = ((ModelNode)composta.Items).Filhos.OrderBy(f => ((IModelViewItem)f).Index).ToList();
                        ((ModelNode)composta.Items).Filhos.Clear();
                        ((ModelNode)composta.Items).Filhos.AddRange(ordenados);
                    }
                }
            }
            XElement nav = raiz.Element("NavigationItems");
            if (nav != null)
            {
                var raizNav = ((IModelApplicationNavigationItems)modelo).NavigationItems;
                Navegacao(modelo, raizNav.Items, nav.Elements("Item"));
                string inicio = (string)nav.Attribute("StartupNavigationItem");
                if (inicio != null)
                {
                    raizNav.StartupNavigationItem = Procurar(raizNav.Items, inicio);
                }
            }
        }

        private static void Navegacao(IModelApplication modelo, IModelNavigationItems itens, IEnumerable<XElement> elementos)
        {
            foreach (XElement e in elementos)
            {
                string id = (string)e.Attribute("Id");
                IModelNavigationItem item = itens[id] ?? Procurar(((IModelApplicationNavigationItems)modelo).NavigationItems.Items, id) ?? Novo(itens, id, id, null);
                if (!ReferenceEquals(((ModelNode)item).Parent, itens))
                {
                    ((ModelNode)((ModelNode)item).Parent).Filhos.Remove((ModelNode)item);
                    ((ModelNode)itens).Filhos.Add((ModelNode)item);
                    ((ModelNode)item).Parent = itens;
                }
                item.Caption = (string)e.Attribute("Caption") ?? item.Caption;
                item.ImageName = (string)e.Attribute("ImageName") ?? item.ImageName;
                if ((string)e.Attribute("View") is string vista)
                {
                    item.View = modelo.Views[vista];
                }
                if ((string)e.Attribute("Index") is string ordem)
                {
                    item.Index = int.Parse(ordem);
                }
                Navegacao(modelo, item.Items, e.Elements("Item"));
            }
            var ordenados = ((ModelNode)itens).Filhos.OrderBy(f => ((IModelNavigationItem)f).Index).ToList();
            ((ModelNode)itens).Filhos.Clear();
            ((ModelNode)itens).Filhos.AddRange(ordenados);
        }

        public static IModelNavigationItem Procurar(IModelNavigationItems itens, string id) =>
            itens.FirstOrDefault(i => i.Id == id) ?? itens.Select(i => Procurar(i.Items, id)).FirstOrDefault(i => i != null);

        private static void Atribuir(ModelNode no, Type tipo, XElement e)
        {
            foreach (XAttribute a in e.Attributes().Where(a => a.Name.LocalName != "Id"))
            {
                PropertyInfo p = new[] { tipo }.Concat(tipo.GetInterfaces()).Select(i => i.GetProperty(a.Name.LocalName)).FirstOrDefault(x => x != null);
                object valor = a.Value;
                if (p != null)
                {
                    Type t = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                    valor = t.IsEnum ? Enum.Parse(t, a.Value) : t == typeof(string) ? a.Value : Convert.ChangeType(a.Value, t, System.Globalization.CultureInfo.InvariantCulture);
                }
                no.SetValue(a.Name.LocalName, valor);
            }
        }
    }
}
