/*
 * Supplies a fixed set of Portuguese text constants, grouped by name prefix: Geral_ for general
 * counts and averages, Assistencia_ for meeting attendance, unprefixed names for service figures
 * and their averages, and two territory totals. Because every member is const, each value is
 * copied into the assemblies that use it, so editing one means rebuilding those assemblies.
 */
using DevExpress.Xpo;

namespace CircuitManager.Module.Helpers {
    public static class Constantes {
        /// <summary>
        /// Geral and Assitencia match the Geral_ and Assistencia_ prefixes used below, while the
        /// four Totais_ strings have no member group of their own.
        /// </summary>
        public const string Geral = "Geral";
        public const string Assitencia = "Assistência";
        public const string Totais_da_Congregacao = "Totais da Congregação";
        public const string Totais_dos_Publicadores = "Totais dos Publicadores";
        public const string Totais_dos_P_Auxiliares = "Totais dos P. Auxiliares";
        public const string Totais_dos_P_Regulares = "Totais dos P.Regulares";
        public const string Geral_Media_de_publicadores = "Média de publicadores";
        /// <summary>
        /// The value is only "Ativos". The pioneer inclusion in the member name is not in the text,
        /// unlike Geral_Publicadores_regulares_inclui_os_pioneiros, whose value spells it out.
        /// </summary>
        public const string Geral_Ativos_inclui_os_pioneiros = "Ativos";
        public const string Geral_Potencial = "Com Potencial";
        public const string Geral_FormadosEBCC = "Formados na EBCC";
        public const string Geral_FormadosEER = "Formados na EER";
        public const string Geral_Publicadores_regulares_inclui_os_pioneiros = "Publicadores regulares (inclui os pioneiros)";
        public const string Geral_Irregulares = "Irregulares";
        public const string Geral_Inativos = "Inativos";
        public const string Geral_Reativados = "Reativados";
        public const string Geral_Novos_publicadores = "Novos publicadores";
        public const string Geral_Foram_batizados = "Novos batizados";
        /// <summary>
        /// The name and the value differ here: the text is "Removidos", so search by the value, not
        /// the member name, when tracing where it appears.
        /// </summary>
        public const string Geral_Desassociados = "Removidos";
        public const string Geral_Readmitidos = "Readmitidos";

        public const string Geral_Total_de_ancioes = "Total de anciãos";
        public const string Geral_Total_de_servos_ministeriais = "Total de servos";
        public const string Geral_Serviram_como_pioneiros_auxiliares = "Serviram como pioneiros auxiliares";
        public const string Geral_Total_de_pioneiros_regulares = "Total de pioneiros regulares";
        public const string Geral_Total_de_pioneiros_especiais = "Total de pioneiros especiais";
        public const string Geral_Quantos_dirigem_estudos_biblicos = "Quantos dirigem estudos";
        public const string Geral_Dirigem_estudos_Pub_Aux = "Dirigem estudos (Pub/Aux)";
        public const string Geral_Dirigem_estudos_Reg = "Dirigem estudos (Reg)";
        public const string Geral_Quantos_fazem_revisitas = "Quantos fazem revisitas";
        /// <summary>
        /// Both donation averages are per publisher, as the "p/ pub." suffix in each value shows.
        /// </summary>
        public const string Geral_Media_de_donativos_para_OMTJ_p_pub = "Média de donativos para OMTJ (p/ pub.)";
        public const string Geral_Media_de_donativos_para_CMSR_p_pub = "Média de donativos para CMSR (p/ pub.)";
        public const string Assistencia_Media_reuniao_no_meio_da_semana = "Média reunião no meio da semana";
        public const string Assistencia_Media_reuniao_no_fim_de_semana = "Média reunião no fim de semana";
        public const string Assistencia_Assistencia_na_primeira_reuniao_da_visita = "Assistência na primeira reunião da visita";
        public const string Assistencia_Assistencia_na_segunda_reuniao_da_visita = "Assistência na segunda reunião da visita";

        public const string Publicacoes = "Publicações";
        public const string Videos = "Vídeos";
        public const string Horas = "Horas";
        public const string Revisitas = "Revisitas";
        /// <summary>
        /// Estudos_Biblicos and Total_de_estudos_biblicos are separate strings, so code that
        /// compares text must use the exact one it was given.
        /// </summary>
        public const string Estudos_Biblicos = "Estudos bíblicos";
        public const string Total_de_estudos_biblicos = "Total de estudos bíblicos";

        /// <summary>
        /// These Media_ values pair with the unprefixed Publicacoes, Videos, Horas, Revisitas and
        /// Estudos_Biblicos counts above.
        /// </summary>
        public const string Media_de_horas = "Média de horas";
        public const string Media_de_publicacoes = "Média de publicações";
        public const string Media_de_videos = "Média de vídeos";
        public const string Media_de_revisitas = "Média de revisitas";
        public const string Media_de_estudos_biblicos = "Média de estudos bíblicos";

        /// <summary>
        /// Two territory figures: how many surdos/nativos are in the territory, and how many of
        /// their addresses are registered.
        /// </summary>
        public const string Total_Surdos_Territorio = "Quantidade de surdos/nativos no território";
        public const string Total_Enderecos_Cadastrados = "Quantidade de endereços de surdos/nativos cadastrados";
    }
}
