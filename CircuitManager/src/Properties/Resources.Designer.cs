namespace CircuitManager.Properties {
    /// <summary>
    ///   Uma classe de recurso fortemente tipado para pesquisar cadeias de caracteres localizadas etc.
    /// </summary>
    // Essa classe foi gerada automaticamente pela classe StronglyTypedResourceBuilder
    // por meio de uma ferramenta como ResGen ou Visual Studio.
    // Para adicionar ou remover um associado, edite o arquivo .ResX e execute ResGen novamente
    // com a opção /str ou recrie o projeto do VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources() {
        }

        /// <summary>
        ///   Retorna a instância de ResourceManager armazenada em cache usada por essa classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("CircuitManager.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Substitui a propriedade CurrentUICulture do thread atual para todas as
        ///   pesquisas de recursos que usam essa classe de recurso fortemente tipado.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static DevExpress.Utils.Svg.SvgImage actions_checkcircled {
            get {
                object obj = ResourceManager.GetObject("actions_checkcircled", resourceCulture);
                return ((DevExpress.Utils.Svg.SvgImage)(obj));
            }
        }

        internal static DevExpress.Utils.Svg.SvgImage actions_info {
            get {
                object obj = ResourceManager.GetObject("actions_info", resourceCulture);
                return ((DevExpress.Utils.Svg.SvgImage)(obj));
            }
        }

        internal static DevExpress.Utils.Svg.SvgImage circuit {
            get {
                object obj = ResourceManager.GetObject("circuit", resourceCulture);
                return ((DevExpress.Utils.Svg.SvgImage)(obj));
            }
        }

        internal static DevExpress.Utils.Svg.SvgImage outlook {
            get {
                object obj = ResourceManager.GetObject("outlook", resourceCulture);
                return ((DevExpress.Utils.Svg.SvgImage)(obj));
            }
        }

        internal static DevExpress.Utils.Svg.SvgImage sc {
            get {
                object obj = ResourceManager.GetObject("sc", resourceCulture);
                return ((DevExpress.Utils.Svg.SvgImage)(obj));
            }
        }

        internal static DevExpress.Utils.Svg.SvgImage weather_lightning {
            get {
                object obj = ResourceManager.GetObject("weather_lightning", resourceCulture);
                return ((DevExpress.Utils.Svg.SvgImage)(obj));
            }
        }
    }
}
