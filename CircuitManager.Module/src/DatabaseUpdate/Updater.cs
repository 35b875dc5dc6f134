/*
 * Seeds and migrates the application's database each time XAF finishes updating the schema.
 * UpdateDatabaseAfterUpdateSchema keeps at most one active user, loads or creates the single
 * Configuracao row and hands it to CargaInicial. CargaInicial runs every seeding step in a fixed
 * order, because later steps read objects that earlier ones create. Most seeders only insert rows
 * when their table is empty. The document steps instead scan .docx and .repx files beside the
 * executable and use DocumentUpdater timestamps to decide whether a stored template is replaced.
 * All work goes through the inherited ObjectSpace, with commits spread across the steps and a
 * final one at the end.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Updating;
using System;
using System.Linq;
using CircuitManager.Module.BusinessObjects;
using System.IO;
using DevExpress.Persistent.BaseImpl;
using CircuitManager.Module.Helpers;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using CircuitManager.Module.BusinessObjects.EAD;
using CircuitManager.Module.BusinessObjects.Eventos;
using CircuitManager.Module.Programacao;
using CircuitManager.Module.BusinessObjects.Escolas.EMR;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.DB;
using DevExpress.XtraRichEdit;
using DevExpress.ExpressApp.Xpo;
using Schema = CircuitManager.Module.BusinessObjects.ESP;

namespace CircuitManager.Module.DatabaseUpdate
{
    // For more typical usage scenarios, be sure to check out https://docs.devexpress.com/eXpressAppFramework/DevExpress.ExpressApp.Updating.ModuleUpdater
    public class Updater : ModuleUpdater
    {
        /// <summary>
        /// Passes the object space and the stored database version straight to ModuleUpdater. Every
        /// method below works through the inherited ObjectSpace property rather than holding state
        /// of its own.
        /// </summary>
        public Updater(IObjectSpace objectSpace, Version currentDBVersion) :
            base(objectSpace, currentDBVersion)
        {
        }

        /// <summary>
        /// Called by XAF after the schema update. It normalises the active-user flags, makes sure a
        /// Configuracao row exists and then runs the whole seed sequence against that row.
        /// </summary>
        public override void UpdateDatabaseAfterUpdateSchema()
        {
            // The base call runs first, so the framework's own post-schema work is complete before
            // any seeding starts.
            base.UpdateDatabaseAfterUpdateSchema();

            // Deactivates users one at a time until at most one remains active. With three active
            // users the loop runs twice, each pass clearing the flag on the first active user
            // found and committing before the next count. With zero or one active user the body
            // never runs, so a database with no active user is left that way.
            while (ObjectSpace.GetObjectsCount(typeof(ApplicationUser), CriteriaOperator.Parse("IsActive = True")) > 1)
            {
                // Which user stays active depends on the order FirstOrDefault returns them in, not
                // on any explicit ranking such as creation date or name.
                ObjectSpace.FirstOrDefault<ApplicationUser>(w => w.IsActive).IsActive = false;
                ObjectSpace.CommitChanges();
            }

            // Only the first Configuracao is used. The rest of the update treats it as the single
            // settings record and passes it to every step that reads or fills settings.
            Configuracao cfg = ObjectSpace.GetObjects<Configuracao>().FirstOrDefault();
            if (cfg == null)
            {
                // A fresh database gets an empty Configuracao, which CargaInicial then fills with
                // statuses, labels, folders, letters and defaults. It is saved by the commits that
                // follow.
                cfg = ObjectSpace.CreateObject<Configuracao>();
            }

            // Carrega dados iniciais
            CargaInicial(cfg);

            // Saves anything still pending after the seed sequence, so nothing created by the
            // steps stays only in memory when the updater returns.
            ObjectSpace.CommitChanges();
        }

        /// <summary>
        /// Runs the ProgramacaoPadrao migrations and then reapplies the standard schedule to recent
        /// open visits. Each query narrows the rows first, so the helpers only receive records that
        /// still hold the columns they read, and the rows already migrated drop out of later runs
        /// as those columns become null.
        /// </summary>
        private void AtualizarProgramacao(Configuracao config)
        {
            // Only ProgramacaoCampo rows with at least one of the six Turno columns set are
            // passed. Rows where all six are null are left out of MigrarTurnos entirely.
            ProgramacaoPadrao.MigrarTurnos(ObjectSpace.GetObjects<ProgramacaoCampo>(CriteriaOperator.Parse("TurnoManhaHora Is Not Null Or TurnoManhaTexto Is Not Null Or TurnoManhaLocal Is Not Null Or TurnoTardeHora Is Not Null Or TurnoTardeTexto Is Not Null Or TurnoTardeLocal Is Not Null")));
            // The three HoraAntiga filters select ProgramacaoEstudo, ProgramacaoRefeicao and
            // ProgramacaoPastoreio rows separately, and all three collections go to MigrarHorarios
            // in a single call.
            ProgramacaoPadrao.MigrarHorarios(ObjectSpace.GetObjects<ProgramacaoEstudo>(CriteriaOperator.Parse("HoraAntiga Is Not Null")), ObjectSpace.GetObjects<ProgramacaoRefeicao>(CriteriaOperator.Parse("HoraAntiga Is Not Null")), ObjectSpace.GetObjects<ProgramacaoPastoreio>(CriteriaOperator.Parse("HoraAntiga Is Not Null")));
            // CriarPadrao and CriarOrientacoes receive the configuration. They run after the
            // migrations above and before any visit below is processed.
            ProgramacaoPadrao.CriarPadrao(config);
            ProgramacaoPadrao.CriarOrientacoes(config);

            // Selects visits with at least one ProgramacaoRefeicao whose Casal is Acompanhante.
            // The bracket syntax is an XPO collection criterion, so a visit matches if any one of
            // its meal rows matches.
            foreach (Visita visita in ObjectSpace.GetObjects<Visita>(CriteriaOperator.Parse("ProgramacaoRefeicoes[Casal = ?]", ProgramacaoCasal.Acompanhante)))
            {
                ProgramacaoPadrao.UnificarRefeicoes(visita);
            }

            // DateTime.Today is midnight, so the window starts at midnight seven days back. A
            // visit dated seven days ago is included; one dated eight days ago is not.
            var dataLimite = DateTime.Today.AddDays(-7);
            // Only visits inside that window that have a congregation and are not yet concluded
            // get the standard schedule applied. Finished or older visits keep whatever schedule
            // they already have.
            foreach (Visita visita in ObjectSpace.GetObjects<Visita>(CriteriaOperator.Parse("Data >= ? And Congregacao Is Not Null And Concluida = False", dataLimite)))
            {
                ProgramacaoPadrao.Aplicar(visita);
            }
        }

        /// <summary>
        /// Runs every seed and migration step in a fixed order, and several steps depend on earlier
        /// ones. InserirTipoVisita must precede AtualizarConfiguracao, which links labels to visit
        /// types by description and copies config.TipoVisita into the first Agenda.
        /// InserirEventoParticipacao must precede ConfigurarParticipacoes, which looks up the O and
        /// P entries. ConfigurarParticipacoes must precede InserirRelatorios, whose custom actions
        /// walk config.Participacoes.
        /// </summary>
        private void CargaInicial(Configuracao config)
        {
            InserirPrivilegios();
            InserirMeetingTimerStyles();
            // Must run before AtualizarConfiguracao. It sets config.TipoVisita on a fresh database
            // and renames the old pioneer course type that the label linking later finds by
            // description.
            InserirTipoVisita(config);
            InserirCanticos();
            InserirTiposEAtividades();
            // Creates and commits the Participacao rows that ConfigurarParticipacoes, on the next
            // line, searches for by abbreviation.
            InserirEventoParticipacao();
            ConfigurarParticipacoes(config);
            InserirDepartamentos();
            AtualizarConfiguracao(config);
            // Letters, e-mails and reports are imported only after the configuration and its
            // participations exist, because the assign actions carried by their contexts write
            // into those objects.
            InserirCartas(config);
            InserirEmails(config);
            InserirRelatorios(config);
            ConfigurarEscola(config);
            ConfigurarEAD();
            // Runs before AtualizarEventos. When PastaPreDiscursos is empty, this step fills it
            // with the Esboços da Reunião Especial folder, and AtualizarEventos then finds the
            // setting already filled.
            AtualizarReuniaoAnual(config);
            AtualizarEventos(config);
            AtualizarProgramacao(config);
            // UnificacaoPessoas and PreenchimentoCircuito receive the object space itself and run
            // after every seeding step above has created its rows.
            UnificacaoPessoas.Unificar(ObjectSpace);
            PreenchimentoCircuito.Preencher(ObjectSpace);

            // The placeholder phone and CEP are written only when the fields are empty, so values
            // a user entered survive every later update.
            if (string.IsNullOrEmpty(config.Telefone))
            {
                config.Telefone = "(99) 99999-9999";
            }

            if (string.IsNullOrEmpty(config.CEP))
            {
                config.CEP = "00.000-000";
            }

            // Commits everything the steps above created without committing themselves, such as
            // the privileges, timer styles, school structures and department links.
            ObjectSpace.CommitChanges();
        }

        /// <summary>
        /// Seeds the configuration's participation list with the Oração (O) and Presidência (P)
        /// entries.
        /// </summary>
        private void ConfigurarParticipacoes(Configuracao config)
        {
            // Counts every ConfiguracaoParticipacao in the database, not only those on this
            // configuration. The two defaults are therefore added at most once, and an entry a
            // user removes later is not recreated as long as any other entry remains.
            if (ObjectSpace.GetObjectsCount(typeof(ConfiguracaoParticipacao), null) == 0)
            {
                var participacao = ObjectSpace.CreateObject<ConfiguracaoParticipacao>();
                // The lookup by Abreviatura relies on InserirEventoParticipacao having created and
                // committed the O and P rows earlier. If no row matches, the entry is still added,
                // with a null Participacao.
                participacao.Participacao = ObjectSpace.FirstOrDefault<Participacao>(f => f.Abreviatura == "O");
                config.Participacoes.Add(participacao);

                var participacao2 = ObjectSpace.CreateObject<ConfiguracaoParticipacao>();
                participacao2.Participacao = ObjectSpace.FirstOrDefault<Participacao>(f => f.Abreviatura == "P");
                config.Participacoes.Add(participacao2);
            }
        }

        /// <summary>
        /// Fills each of four outline folder settings that is empty with a folder under
        /// Util.AppData(), in its Arquivos subfolder, and creates the folder when it is missing. A
        /// path that is already set is left untouched, even if it points somewhere that no longer
        /// exists.
        /// </summary>
        private void AtualizarEventos(Configuracao config)
        {
            if (string.IsNullOrEmpty(config.PastaDiscursos))
            {
                // Path.Combine joins the parts with the platform separator, giving AppData, then
                // Arquivos, then Esboços da Assembleia as nested folders.
                var pasta = Path.Combine(Util.AppData(), "Arquivos", "Esboços da Assembleia");
                if (!Directory.Exists(pasta))
                {
                    Util.CreateDirectorySafe(pasta);
                }

                // The setting is assigned once Util.CreateDirectorySafe returns, so the stored
                // path is always the combined one built above.
                config.PastaDiscursos = pasta;
            }

            if (string.IsNullOrEmpty(config.PastaCongresso))
            {
                var pasta = Path.Combine(Util.AppData(), "Arquivos", "Esboços do Congresso");
                if (!Directory.Exists(pasta))
                {
                    Util.CreateDirectorySafe(pasta);
                }

                config.PastaCongresso = pasta;
            }

            // Same pattern for the annual meeting folder. AtualizarReuniaoAnual runs earlier in
            // CargaInicial and assigns this setting first when it is empty.
            if (string.IsNullOrEmpty(config.PastaPreDiscursos))
            {
                var pasta = Path.Combine(Util.AppData(), "Arquivos", "Esboços da Reunião Anual");
                if (!Directory.Exists(pasta))
                {
                    Util.CreateDirectorySafe(pasta);
                }

                config.PastaPreDiscursos = pasta;
            }

            // The EMR folder follows the same rule: it is set once while empty and never
            // overwritten afterwards.
            if (string.IsNullOrEmpty(config.PastaEMR))
            {
                var pasta = Path.Combine(Util.AppData(), "Arquivos", "Esboços da EMR");
                if (!Directory.Exists(pasta))
                {
                    Util.CreateDirectorySafe(pasta);
                }

                config.PastaEMR = pasta;
            }
        }

        /// <summary>
        /// Ensures the pre-discourse folder is set and performs a one-time migration of Assembleia
        /// pre-event data into the separate ReuniaoAnual model. Programs, parts and designations
        /// are copied, and each old program is mapped to its new copy through a dictionary so that
        /// copied designations point at the copied program.
        /// </summary>
        private void AtualizarReuniaoAnual(Configuracao config)
        {
            if (string.IsNullOrEmpty(config.PastaPreDiscursos))
            {
                var pasta = Path.Combine(Util.AppData(), "Arquivos", "Esboços da Reunião Especial");
                if (!Directory.Exists(pasta))
                {
                    Util.CreateDirectorySafe(pasta);
                }
                config.PastaPreDiscursos = pasta;
            }

            // The migration runs only when some AssembleiaParte has RealizaPre set and no
            // ReuniaoAnual exists yet. Once any ReuniaoAnual is saved, the second count is no
            // longer zero, so later runs skip the block and never duplicate events.
            if (ObjectSpace.GetObjectsCount(typeof(AssembleiaParte), CriteriaOperator.Parse("RealizaPre")) > 0 && ObjectSpace.GetObjectsCount(typeof(BusinessObjects.RAP.ReuniaoAnual), null) == 0)
            {
                // Maps the Oid of each source PreAssembleiaPrograma to its new
                // ReuniaoAnualPrograma. It is declared outside the event loop, so it keeps the
                // entries from every event processed so far.
                var programasEvento = new Dictionary<Guid, BusinessObjects.RAP.ReuniaoAnualPrograma>();

                // Filters in memory over all Assembleia objects, so only events with at least one
                // RealizaPre part are copied.
                foreach (Assembleia evento in ObjectSpace.GetObjects<Assembleia>().Where(w => w.Partes.Any(a => a.RealizaPre)))
                {
                    var novoEvento = ObjectSpace.CreateObject<BusinessObjects.RAP.ReuniaoAnual>();
                    novoEvento.Tema = evento.TemaPreAssembleia;
                    novoEvento.AnoInicial = evento.AnoInicial;
                    novoEvento.AnoFinal = evento.AnoFinal;
                    novoEvento.Circuito = evento.Circuito;

                    // Deletes any programs and parts the new ReuniaoAnual already holds, so the
                    // event ends up containing only the copies made below.
                    ObjectSpace.Delete(novoEvento.Programas);
                    ObjectSpace.Delete(novoEvento.Partes);

                    // Every pre-program of the source event is copied field by field. Setting
                    // Evento links the copy to the new ReuniaoAnual.
                    foreach (PreAssembleiaPrograma programa in evento.PreProgramas)
                    {
                        var novoPrograma = ObjectSpace.CreateObject<BusinessObjects.RAP.ReuniaoAnualPrograma>();
                        novoPrograma.Duracao = programa.Duracao;
                        novoPrograma.Participacao = programa.Participacao;
                        novoPrograma.Numero = programa.Numero;
                        novoPrograma.Exibir = programa.Exibir;
                        novoPrograma.Destacar = programa.Destacar;
                        novoPrograma.Estilo = programa.Estilo;
                        novoPrograma.ExibirDetalhes = programa.ExibirDetalhes;
                        novoPrograma.ExibirHora = programa.ExibirHora;
                        novoPrograma.Inicio = programa.Inicio;
                        novoPrograma.Tema = programa.Tema;
                        novoPrograma.Evento = novoEvento;

                        // Uses the indexer rather than Add, so a repeated Oid overwrites the
                        // earlier entry instead of throwing.
                        programasEvento[programa.Oid] = novoPrograma;
                    }

                    // Only parts flagged RealizaPre become ReuniaoAnualParte rows, carrying over
                    // their dates, rehearsal data, colours and places.
                    foreach (AssembleiaParte parte in evento.Partes.Where(a => a.RealizaPre))
                    {
                        var novoPrograma = ObjectSpace.CreateObject<BusinessObjects.RAP.ReuniaoAnualParte>();
                        novoPrograma.Parte = parte.Parte;
                        novoPrograma.Data = parte.Data;
                        novoPrograma.DataEnsaio = parte.DataEnsaio;
                        novoPrograma.CorFundo = parte.CorFundo;
                        novoPrograma.CorContraste = parte.CorContraste;
                        novoPrograma.Local = parte.Local;
                        novoPrograma.LocalEnsaio = parte.LocalEnsaio;
                        novoPrograma.Evento = novoEvento;

                        foreach (PartePreDesignacao designacao in parte.PreDesignacoes)
                        {
                            // Designations are copied only when their program's Oid was recorded
                            // above. Any others are skipped without error, and checking
                            // ContainsKey before indexing avoids a KeyNotFoundException.
                            if (programasEvento.ContainsKey(designacao.Designacao.Oid))
                            {
                                var novaDesignacao = ObjectSpace.CreateObject<BusinessObjects.RAP.ReuniaoAnualParteProgramaDesignacao>();
                                novaDesignacao.Programa = programasEvento[designacao.Designacao.Oid];
                                novaDesignacao.Aceito = designacao.Aceito;
                                novaDesignacao.Notificado = designacao.Notificado;
                                novaDesignacao.DataEnsaio = designacao.DataEnsaio;
                                novaDesignacao.DesignadoNome = designacao.DesignadoNome;
                                // Estilo is read from the linked program, designacao.Designacao,
                                // not from the designation itself.
                                novaDesignacao.Estilo = designacao.Designacao.Estilo;
                                novaDesignacao.Parte = novoPrograma;
                                // Designee and substitute are copied as references, so the new
                                // designation points at the same people as the source.
                                novaDesignacao.Designado = designacao.Designado;
                                novaDesignacao.Substituto = designacao.Substituto;
                            }
                        }
                    }
                }

                // A single commit at the end saves the new events, programs, parts and
                // designations together.
                ObjectSpace.CommitChanges();
            }
        }

        private Schema.Pioneiro GetOrCreatePioneiro(Irmao irmao)
        {
            if (irmao == null)
            {
                return null;
            }

            Schema.Pioneiro pessoa = ObjectSpace.GetObjects<Schema.Pioneiro>().FirstOrDefault(f => f.ImportId != Guid.Empty && f.ImportId == irmao.ImportId);

            if (pessoa == null)
            {
                pessoa = ObjectSpace.GetObjects<Schema.Pioneiro>().FirstOrDefault(f => (!string.IsNullOrEmpty(f.Contato.Email) && f.Contato.Email.Equals(irmao.Contato.Email ?? String.Empty))
                            || (!string.IsNullOrEmpty(f.Contato.EmailPessoal) && f.Contato.EmailPessoal.Equals(irmao.Contato.EmailPessoal ?? String.Empty)));

                if (pessoa == null)
                {
                    pessoa = ObjectSpace.GetObjects<Schema.Pioneiro>().FirstOrDefault(f => f.Nome == irmao.Nome && f.Congregacao.ImportId == irmao.Congregacao.ImportId);

                    if (pessoa == null)
                    {
                        pessoa = ObjectSpace.CreateObject<Schema.Pioneiro>();
                        pessoa.Nome = irmao.Nome;
                        pessoa.Congregacao = irmao.Congregacao;
                        pessoa.ImportId = irmao.ImportId;
                        // Do Irmao:
                        pessoa.Nome = irmao.Nome;
                        pessoa.Irma = irmao.Irma;
                        pessoa.Anciao = irmao.Anciao;
                        pessoa.Servo = irmao.Servo;
                        pessoa.Congregacao = irmao.Congregacao;
                        pessoa.Contato = new Contato(pessoa.Session)
                        {
                            Telefone1 = irmao.Contato.Telefone1,
                            Telefone2 = irmao.Contato.Telefone2,
                            Email = irmao.Contato.Email,
                            EmailPessoal = irmao.Contato.EmailPessoal,
                            WhatsApp = irmao.Contato.WhatsApp
                        };
                    }
                }
            }

            return pessoa;
        }

        /// <summary>
        /// Seeds the tutorial catalogue of Modulo and Secao records only when no Modulo exists, so
        /// later edits are never overwritten. The nested tuple list holds five modules with 2, 11,
        /// 2, 5 and 3 sections, 23 in total.
        /// </summary>
        private void ConfigurarEAD()
        {
            if (ObjectSpace.GetObjectsCount(typeof(Modulo)) == 0)
            {
                // Each module tuple carries its title, its description and a list of section
                // tuples, each holding a title, a description and a video link.
                var modulos = new List<(string TituloModulo, string DescricaoModulo, List<(string TituloSecao, string DescricaoSecao, string LinkVideo)> Secoes)>
                {
                    (
                        "Módulo 1: Instalação e Configuração Inicial",
                        "Como instalar e configurar o Circuit Manager.",
                        new List<(string, string, string)>
                        {
                            ("Seção 1.1: Download e Instalação", "Como baixar e instalar o Circuit Manager no seu computador.", "link_para_video_1_1"),
                            ("Seção 1.2: Visão Geral da Interface", "Introdução à interface do Circuit Manager.", "link_para_video_1_2")
                        }
                    ),
                    (
                        "Módulo 2: Cadastros",
                        "Como cadastrar e gerenciar informações no Circuit Manager.",
                        new List<(string, string, string)>
                        {
                            ("Seção 2.1: Dados do Circuito", "Como cadastrar e gerenciar circuitos.", "link_para_video_2_1"),
                            ("Seção 2.2: Cadastro de Congregações", "Como cadastrar e gerenciar congregações.", "link_para_video_2_2"),
                            ("Seção 2.3: Cadastro de Irmãos", "Como cadastrar e gerenciar informações dos irmãos.", "link_para_video_2_3"),
                            ("Seção 2.4: Cadastro de Pioneiros", "Como cadastrar e gerenciar pioneiros.", "link_para_video_2_4"),
                            ("Seção 2.5: Cadastro de Eventos", "Como cadastrar e gerenciar eventos.", "link_para_video_2_5"),
                            ("Seção 2.6: Cadastro de Anexos", ".", "link_para_video_2_5"),
                            ("Seção 2.7: Cadastro de Cartas", ".", "link_para_video_2_5"),
                            ("Seção 2.8: Cadastro de Modelos de Email", ".", "link_para_video_2_5"),
                            ("Seção 2.9: Cadastro de Compromissos", ".", "link_para_video_2_5"),
                            ("Seção 2.10: Cadastro de Tarefas", ".", "link_para_video_2_5"),
                            ("Seção 2.11: Configurações do Sistema", "Como personalizar minhas configurações.", "link_para_video_2_5"),
                        }
                    ),
                    (
                        "Módulo 3: Relatórios",
                        "Como criar e gerenciar relatórios no Circuit Manager.",
                        new List<(string, string, string)>
                        {
                            ("Seção 3.1: Criação de Relatórios", "Como criar relatórios personalizados.", "link_para_video_3_1"),
                            ("Seção 3.2: Gerenciamento de Relatórios", "Como gerenciar e organizar relatórios.", "link_para_video_3_2")
                        }
                    ),
                    (
                        "Módulo 4: Processos",
                        "Como gerenciar processos no Circuit Manager.",
                        new List<(string, string, string)>
                        {
                            ("Seção 4.1: Processos da Visita", "Como gerenciar processos relacionados a visitas.", "link_para_video_4_1"),
                            ("Seção 4.2: Processos da Assembleia", "Como gerenciar processos relacionados a assembleias.", "link_para_video_4_2"),
                            ("Seção 4.3: Processos da Reunião Anual com Pioneiros (RAP)", "Como gerenciar processos relacionados a Reunião Anual de Pioneiros.", "link_para_video_4_2"),
                            ("Seção 4.4: Processos de Escola do Serviço de Pioneiros (ESP)", "Como gerenciar processos relacionados à escola de pioneiros.", "link_para_video_4_3"),
                            ("Seção 4.5: Processos de Controle de Veículo", ".", "link_para_video_4_3")
                        }
                    ),
                    (
                        "Módulo 5: Configurações Avançadas",
                        "Configurações avançadas no Circuit Manager.",
                        new List<(string, string, string)>
                        {
                            ("Seção 5.1: Atualizações", "Como realizar atualizações no sistema.", "link_para_video_5_1"),
                            ("Seção 5.2: Backup e Restauração", "Como realizar backup e restauração do banco de dados.", "link_para_video_5_2"),
                            ("Seção 5.3: Edição avançada de relatórios", "Se você deseja realizar edições avanças nos relatórios, esse vídeo é para você.", "link_para_video_5_3")
                        }
                    )
                };

                // The deconstructed names match the tuple element names, so the loop body maps
                // each element onto the matching Modulo property.
                foreach (var (TituloModulo, DescricaoModulo, Secoes) in modulos)
                {
                    var modulo = ObjectSpace.CreateObject<Modulo>();
                    modulo.Nome = TituloModulo;
                    modulo.Descricao = DescricaoModulo;

                    foreach (var (TituloSecao, DescricaoSecao, LinkVideo) in Secoes)
                    {
                        var secao = ObjectSpace.CreateObject<Secao>();
                        secao.Nome = TituloSecao;
                        secao.Descricao = DescricaoSecao;
                        secao.Link = LinkVideo;
                        // Each Secao is linked through the module's Secoes collection rather than
                        // through a back reference set on the section.
                        modulo.Secoes.Add(secao);
                    }
                }

                // Commits at once, so the modules and sections are saved even if a later step
                // throws.
                ObjectSpace.CommitChanges();
            }
        }

        /// <summary>
        /// Seeds the pioneer school curriculum only when no EscolaUnidade exists: four units on
        /// Tuesday to Friday, one per section, and 18 structures tied to them. Nothing is committed
        /// here; the objects are saved by the next CommitChanges in the run.
        /// </summary>
        private void ConfigurarEscola(Configuracao config)
        {
            if (ObjectSpace.GetObjectsCount(typeof(Schema.EscolaUnidade)) == 0)
            {
                // Dia and Secao pair the four units with the weekdays Tuesday through Friday and
                // the sections Secao1 through Secao4, in that order. Descricao values such as 5(b)
                // are stored exactly as written.
                var unidade5 = ObjectSpace.CreateObject<Schema.EscolaUnidade>();
                unidade5.Descricao = "5(b)";
                unidade5.Dia = EventDayOfWeek.Tuesday;
                unidade5.Secao = Schema.EventSection.Secao1;
                unidade5.Tema = "De casa em casa — Nossa principal maneira de pregar";

                var unidade9 = ObjectSpace.CreateObject<Schema.EscolaUnidade>();
                unidade9.Descricao = "9(a)";
                unidade9.Dia = EventDayOfWeek.Wednesday;
                unidade9.Secao = Schema.EventSection.Secao2;
                unidade9.Tema = "Participe nas várias modalidades de pregação";

                var unidade12 = ObjectSpace.CreateObject<Schema.EscolaUnidade>();
                unidade12.Descricao = "12(a)";
                unidade12.Dia = EventDayOfWeek.Thursday;
                unidade12.Secao = Schema.EventSection.Secao3;
                unidade12.Tema = "Faça boas revisitas";

                var unidade14 = ObjectSpace.CreateObject<Schema.EscolaUnidade>();
                unidade14.Descricao = "14(b)";
                unidade14.Dia = EventDayOfWeek.Friday;
                unidade14.Secao = Schema.EventSection.Secao4;
                unidade14.Tema = "Dirija estudos bíblicos que progridem";

                // Each tuple becomes one EscolaEstrutura. Unit 5(b) gets 3, 9(a) gets 3, 12(a)
                // gets 8 and 14(b) gets 4, covering Assignment1 to Assignment18 once each. Mais is
                // true only for the 5a/5b/5c entry. Several Instrucoes strings embed <b> tags and
                // CR-LF breaks as part of the text.
                var lista = new List<(Schema.EscolaUnidade unidade, string Instrucoes, string Observacao, string Cena, string Tipo, string Tempo, Schema.StudentAssignments Designacao, bool Mais)>{
                    (unidade5, "Como parte de sua adoração em família, um casal conversa sobre seus planos para pregar. Eles analisam a formação religiosa e cultural das pessoas na região em que planejam pregar e consideram duas ou três “Verdades que amamos ensinar” do Apêndice A da brochura Ame as Pessoas — Faça Discípulos, que talvez chamem a atenção das pesso-as que encontrarem. Eles relembram que não é necessário decorar uma apresentação, porque seu foco deve ser mostrar interesse pesso-al. Eles conversam sobre como usar a sugestão do Apêndice A da bro-chura Ame as Pessoas — Faça Discípulos para falar de uma verdade bíblica simples quando apropriado. No final, eles analisam vídeos e publicações do Kit de Ferramentas de Ensino que poderiam usar caso a pessoa demonstre ter a “disposição correta”. Ambos expressam seu desejo de tocar o coração das pessoas a quem pregam. (At 13:44-48; w18.10 12 §§ 3 4)", "", "Um casal se prepara para a pregação.", "1 (Demonstração)", "4 min ou menos", Schema.StudentAssignments.Assignment1, false),
                    (unidade5, "Depois de mostrar interesse pessoal, um pioneiro fala sobre uma verdade bíblica que interessa à pessoa, usando uma das perguntas nas páginas 5 a 36 da Tradução do Novo Mundo ou um texto bíblico do Apêndice A da brochura Ame as Pessoas.", "", "Primeira conversa na pregação de casa em casa", "2 (Demonstração)", "2 min ou menos", Schema.StudentAssignments.Assignment2, false),
                    (unidade5, "Depois que o publicador se apresenta, o morador o interrompe e diz muito bravo: “Ah, não! Hoje não!” O morador volta para dentro de casa. O publicador vai para o outro lado do palco e começa o seguinte monólogo: “As pessoas aqui são mal educadas e ficam se achando. Nunca mais vou bater nessa casa.” O publicador sai do palco. A demonstração continua com o instrutor perguntando ao morador: “Por que você reagiu desse jeito?” O morador reconhece que no passado gostava de conversar com as Testemunhas de Jeová e de ler as publicações delas. O morador conta que recentemente perdeu o emprego e seu plano de saúde, e que sua esposa foi diagnosticada com uma doença grave. Ele pede desculpas por sua frustração tê lo feito ser mal educado.", "", "Primeira conversa na pregação de casa em casa", "3 (Demonstração, monólogo e entrevista)", "3 min ou menos", Schema.StudentAssignments.Assignment3, false),
                    (unidade9, "Ao ler uma publicação bíblica, um publicador espontaneamente comenta um ponto interessante da publicação para a pessoa que está sentada ao seu lado ou que está próxima dele. Eles começam uma conversa agradável.", "", "Dentro de um transporte público ou sentado num lugar público", "4 (Demonstração)", "1 min", Schema.StudentAssignments.Assignment4, false),
                    (unidade9, "<b>5a:</b> (2 min ou menos) Dois publicadores, trabalhando juntos, não escolhem bem as pessoas com quem vão tentar conversar. Eles tentam conversar com uma pessoa e depois com a outra (elas estão ocupadas atendendo algum cliente, falando no telefone, carregando sacolas pesadas ou em alguma outra atividade). Os publicadores tentam oferecer uma publicação, mas nenhuma pessoa aceita conversar.\r\n" +
                        "<b>5b:</b> (2 min ou menos) O primeiro publicador se aproxima de uma pessoa que não está ocupada e fala sobre o clima ou outro assunto. A pessoa responde e depois de falarem um pouco sobre esse assunto, o publicador direciona a conversa para um assunto bíblico, mas sem mencionar a Bíblia ou oferecer publicações.\r\n" +
                        "<b>5c:</b> (2 min ou menos) O segundo publicador se aproxima de uma pessoa e fala de forma amigável sobre o que a pessoa está fazendo. A pessoa responde de forma educada e, depois de uma conversa breve, o publicador introduz uma verdade bíblica dizendo: “Você sabia que . . . ?” ou “Já ouviu falar que . . . ?”. Daí, o publicador considera um texto bíblico relacionado do Apêndice A da brochura Ame as Pessoas. A pessoa mostra interesse, e eles combinam de se encontrar de novo.\r\n", "", "Pregação num lugar público (na rua, num parque, no ponto de ônibus, numa loja ou em outro lugar)", "5a, 5b e 5c (Demonstrações)", "6 min ou menos", Schema.StudentAssignments.Assignment5, true),
                    (unidade9, "Um publicador usa apenas a Bíblia ao reagir a uma das seguintes frases que um morador disse:\r\n" +
                        "  ●  “Deus não existe!”\r\n" +
                        "  ●  “Um parente meu acabou de falecer...”\r\n" +
                        "  ●  “A Bíblia realmente vem de Deus?”\r\n" +
                        "  ●  “As Testemunhas de Jeová são arrogantes por acreditarem que são a única religião verdadeira.”", "", "O aluno pode escolher uma cena comum na região.", "6 (Demonstração)", "4 min ou menos", Schema.StudentAssignments.Assignment6, false),
                    (unidade12, "Depois de passar a manhã toda na pregação, dois publicadores fazem um intervalo e falam sobre um morador que fez uma pergunta bem difícil. O novo publicador não se sente confiante para fazer a revisita e pede para o pioneiro a faça por ele. O pioneiro diz que confia no publicador, e juntos eles pesquisam sobre a pergunta do morador usando as publicações mais adequadas do Kit de Ferramentas de Ensino, do jw.org ou da BIBLIOTECA ON LINE da Torre de Vigia®. Depois de pesquisarem juntos sobre o assunto, o pioneiro sugere um jeito simples de começar a conversa: “Eu gostei muito da nossa conversa semana passada. Eu me lembro que você fez uma pergunta interessante. Fiz uma pesquisa sobre o assunto e gostaria de mostrar pra você a resposta.” Então eles ensaiam, com o pioneiro fazendo o papel do morador. No final do ensaio, o novo publicador já se sente preparado para fazer a revisita, agradece ao pioneiro pelas sugestões e pergunta se ele gostaria de acompanhá lo quando ele for fazer a revisita. O pioneiro aceita.", "", "Depois que tiveram a primeira conversa com um morador, um pioneiro experiente ajuda um novo publicador a planejar a revisita.", "7 (Demonstração)", "4 min ou menos", Schema.StudentAssignments.Assignment7, false),
                    (unidade12, "<b>8a:</b> (2 min ou menos) Demonstre como fazer da forma errada. Um publicador usa uma apresentação decorada. Ele(a)não se apresenta, mostra pouco interesse na pessoa, não deixa um assunto para considerar na próxima conversa e não combina uma revisita. O publicador simplesmente lê um texto bíblico, faz um breve comentário e então oferece uma publicação, mas o assunto dela não tem nada a ver com o que ele disse. A pessoa aceita a publicação e parece interessada. Mas o publicador não menciona nenhuma pergunta ou assunto para considerar na próxima conversa nem combina dia e horário específicos para conversarem de novo. Em vez disso, depois de entregar a publicação, ele rapidamente termina a conversa, desejando um bom dia para a pessoa.\r\n" +
                        "<b>8b:</b> (3 min ou menos) Demonstre como fazer da forma certa. Um publicador começa uma conversa mostrando interesse na pessoa. Depois que o morador responde favoravelmente e começa a participar na conversa, o publicador introduz uma verdade bíblica do Apêndice A da brochura Ame as Pessoas. Depois de ler e aplicar o(s) texto(s) bíblico(s) relacionado(s), o publicador faz uma pergunta ou menciona um tópico debaixo do mesmo assunto no Apêndice A para considerar na próxima conversa e combina dia e horário específicos para conversarem de novo. No final da demonstração, o publicador faz um pequeno monólogo sobre o que o morador disse e sobre não ver a hora de voltar e continuar a conversa no horário marcado.\r\n", "", "Pregação de casa em casa ou qualquer outra forma de testemunho público", "8a e 8b (Demonstrações)", "5 min ou menos", Schema.StudentAssignments.Assignment8, false),
                    (unidade12, "Cada publicador fala para o outro alguns detalhes importantes sobre o que planeja para fazer as revisitas. Ao fazerem isso, eles conversam sobre o que pode dar certo, e cada um dá uma boa ideia para o outro usar na sua revisita. Eles também ajudam um ao outro a se preparar para possíveis desafios, como, por exemplo, se outra pessoa atender; se o morador que ele quer revisitar não estiver em casa; e se o morador disser: “Estou ocupado agora” ou “Não estou interessado.” Depois disso, os dois publicadores decidem para quem vão ligar ou mandar mensagem primeiro e em que ordem vão fazer as revisitas para usar seu tempo da melhor maneira possível.", "", "Dois publicadores se preparam para fazer as revisitas do dia.", "9 (Demonstração)", "3 min ou menos", Schema.StudentAssignments.Assignment9, false),
                    (unidade12, "Um publicador começa a conversa: “Oi, [nome do morador]. Que bom que encontrei você hoje. Talvez você se lembre, meu nome é . . . Tudo bem com você?” O morador responde: “É, tô bem . . .” O publicador diz: “Que bom! Na última vez que eu estive aqui, nós conversamos sobre se Deus se importa com o sofrimento. Você disse que tem dúvidas so-bre isso, principalmente depois que sua mãe sofreu um acidente de carro. Falando nisso, como ela está?” O morador responde: “Ela tem altos e baixos. Hoje ela está bem.” O publicador fala de forma bondosa: “Que bom que ela está bem. Não deve ser nada fácil para você enfren-tar essa situação.” O morador admite: “Nem me fale, mas estou aguen-tando. Obrigado por se preocupar.” O publicador continua: “Depois que conversamos, eu fiquei pensando em vocês. Você talvez se lembre que, antes de ir embora, eu prometi voltar para responder por que Deus permite o sofrimento, mesmo tendo poder para acabar com ele. Se você quiser, eu posso mostrar a resposta da Bíblia para você.” O morador responde: “Ah sim, eu quero saber.” (w14 1/1 8)", "O publicador pode colocar o roteiro a seguir em suas próprias palavras. O publicador deve mostrar interesse sincero no morador.", "Revisitando pela primeira vez alguém que mostrou interesse.", "10 (Demonstração)", "2 min ou menos", Schema.StudentAssignments.Assignment10, false),
                    (unidade12, "Um publicador (no palco) liga para um morador (fora do palco) para fazer uma revisita, e ele atende. Depois de se cumprimentarem, o publicador menciona que foi algumas vezes até a casa do morador, mas não o encontrou. O morador agradece a ligação e diz que recentemente tem trabalhado muito. O publicador reconhece a dificuldade do morador e pergunta se ele tem alguns minutos para responder à pergunta que ele fez no final da última conversa. O morador aceita. O publicador faz um resumo rápido do que eles conversaram da última vez e então usa um texto bíblico para responder à pergunta que ele deixou. Então, o publicador faz outra pergunta para ser respondida e sugere um horário conveniente para continuarem conversando. O morador diz que estará disponível no horário de almoço (ou à noite) para conversarem mais sobre o assunto. Eles combinam um horário específico. Depois de terminar a conversa, o publicador faz um monólogo, dizendo que, apesar de esse horário ser inconveniente pare ele, está fica feliz de finalmente ter conseguido falar com o morador e combinado outra revisita.", "", "No final da primeira conversa, o publicador combinou com o morador o dia e a hora para a revisita, mas depois não consegue encontrar o morador em casa.", "11 (Demonstração)", "3 min ou menos", Schema.StudentAssignments.Assignment11, false),
                    (unidade12, "Depois de se apresentar e lembrar o morador da última conversa que tiveram, o publicador fala sobre algo numa publicação, relacionado ao assunto. A conversa continua, e o morador menciona um problema que ele está passando. Dessa vez, o publicador usa um smartphone ou \r\ntablet (se apropriado para a região) para mostrar para o morador o jw.org. O publicador mostra como navegar no site e mostra um artigo que fala sobre um problema específico do morador. (Se for mais apropriado para a região, o publicador pode demonstrar como usar a Tradução do Novo Mundo.) O morador agradece. O publicador então faz uma pergunta ou menciona um assunto para considerar na próxima visita. Eles marcam dia e hora para essa visita, e a demonstração termina.\r\n", "", "Um publicador faz uma revisita para mostrar ao morador uma publicação sobre um assunto pelo qual o morador se interessou.", "12 (Demonstração)", "3 min ou menos", Schema.StudentAssignments.Assignment12, false),
                    (unidade12, "Depois de uma breve conversa sobre o que conversaram da última vez, o publicador mostra a brochura Seja Feliz para Sempre! ou a Bíblia e considera um assunto apropriado para o morador. Depois disso, o publicador faz uma pergunta (para considerar na próxima conversa) e pergunta se a pessoa deseja combinar um dia e horário específicos para continuarem conversando. A pessoa concorda e diz qual dia e horário é melhor para ela. Ela diz que talvez sua família também goste de aprender essas coisas com o publicador.", "", "Um publicador conversa regularmente sobre a Bíblia com uma pessoa interessada sem ter deixado com ela nenhuma publicação. Desta vez, o publicador demonstra como é um estudo bíblico.", "13 (Demonstração)", "3 min ou menos", Schema.StudentAssignments.Assignment13, false),
                    (unidade12, "Depois de brevemente se cumprimentarem e conversarem, o publicador dá a brochura para o morador e pede para ele dar uma olhada nas lições dela. Eles então conversam sobre a pergunta de ponto de vista na parte de trás da brochura. O publicador então explica brevemente os recursos da brochura e combina de voltar e considerar a primeira lição.", "", "Ao fazer uma revisita, um publicador começa um estudo usando a brochura Seja Feliz para Sempre! (Você pode usar a brochura em formato eletrônico ou impresso, dependendo do que for apropriado localmente.)", "14 (Demonstração)", "3 min ou menos", Schema.StudentAssignments.Assignment14, false),
                    (unidade14, "O publicador destaca a pergunta de ponto de vista da parte de trás da brochura e então conversa com o morador sobre esses pontos. Antes de terminar a conversa, ele faz uma breve revisão do que o morador aprendeu. Impressionado, o morador aceita continuar a conversa na lição 01.", "", "Um publicador usa a brochura Seja Feliz para Sempre! para iniciar um estudo bíblico.", "15 (Demonstração)", "4 min ou menos", Schema.StudentAssignments.Assignment15, false),
                    (unidade14, "O publicador considera com o estudante as perguntas da lição 01, ponto 3, da brochura Seja Feliz para Sempre!. O publicador fala pouco e permite que o morador fique à vontade para se expressar. (Pr 20:5)", "", "Forma correta de dirigir um estudo bíblico", "16 (Demonstração)", "3 min ou menos", Schema.StudentAssignments.Assignment16, false),
                    (unidade14, "Instrutor e estudante conversam sobre a lição 13, ponto 4. O estudante diz que acha que têm algo de bom em todas as religiões. Sem falar muito, o instrutor usa com jeito textos bíblicos, perguntas e o vídeo (sem mostrar durante a demonstração) para ajudar o estudante a raciocinar sobre o assunto. O estudante começa a perceber que o que ele achava não está de acordo com a Bíblia.", "", "Um publicador dirigindo um estudo bíblico no livro Seja Feliz para Sempre!.", "17 (Demonstração)", "4 min ou menos", Schema.StudentAssignments.Assignment17, false),
                    (unidade14, "Instrutor e estudante começam a conversar sobre a lição 22, ponto 4. O estudante diz que está preocupado se alguém ficar chateado ou irritado quando ele tentar contar o que está aprendendo da Bíblia a outros. Usando a lição 22, ponto 4, o instrutor com habilidade o deixa mais tranquilo, e o estudante agradece. O instrutor o elogia pelo seu desejo de falar sobre as boas novas a outros e o anima dizendo que ele vai conseguir fazer isso bem.", "", "Um publicador dirigindo um estudo bíblico no livro Seja Feliz para Sempre!.", "18 (Demonstração)", "4 min ou menos", Schema.StudentAssignments.Assignment18, false)
                };
                // Copies every tuple element onto a new EscolaEstrutura without any lookup. The
                // count check above is therefore the only guard against a second set of
                // structures.
                foreach (var (unidade, Instrucoes, Observacao, Cena, Tipo, Tempo, Designacao, Mais) in lista)
                {
                    var estrutura = ObjectSpace.CreateObject<Schema.EscolaEstrutura>();
                    estrutura.Unidade = unidade;
                    estrutura.Instrucoes = Instrucoes;
                    estrutura.Observacao = Observacao;
                    estrutura.Cena = Cena;
                    estrutura.Tipo = Tipo;
                    estrutura.Tempo = Tempo;
                    estrutura.Designacao = Designacao;
                    estrutura.Mais = Mais;
                }
            }
        }

        /// <summary>
        /// Imports every .docx file in the Emails folder next to the executable as a ModeloEmail.
        /// For each file it records or refreshes a DocumentUpdater entry to learn whether the
        /// template changed and builds a context. For file names it recognises, it then calls
        /// CreateEmail with the matching data type and assignment. Files with unrecognised names
        /// only get the DocumentUpdater entry.
        /// </summary>
        private void InserirEmails(Configuracao config)
        {
            // Directory.GetFiles below throws DirectoryNotFoundException if this folder is
            // missing, and the exception propagates out of the update.
            string pasta = $"{Util.AppExe()}\\Emails";
            string mascara = "*.docx";
            DocumentType docType = DocumentType.Email;

            foreach (string arquivo in Directory.GetFiles(pasta, mascara))
            {
                string emailName = Path.GetFileNameWithoutExtension(arquivo);

                var info = new FileInfo(arquivo);
                // Item2 is the force flag. It is true when the file is new to DocumentUpdater or
                // newer than its recorded write time, which tells CreateEmail to reload the
                // template.
                bool force = this.GetOrCreateDocType(info, docType).Item2;

                // Shared base context holding the session, configuration, file name and force
                // flag. Each case adds the data type the template is bound to and an assignment
                // pair.
                DocumentCreationContext<ModeloEmail> baseContext = DocumentCreationContextFactory
                    .CreateEmailContext(config.Session, config)
                    .WithFilename(emailName)
                    .WithForce(force);

                // Matching is on the exact file name without its extension, so renaming a .docx
                // file or changing its accents makes it fall through every case.
                switch (emailName)
                {
                    case "Informações sobre o próximo orador da série na reunião especial com os pioneiros":
                        this.CreateEmail(baseContext
                            .WithDataType(typeof(BusinessObjects.RAP.ReuniaoAnualParteProgramaDesignacao))
                            .WithAssignment("Name", "ReuniaoAnualProximoOrador")
                        );
                        break;

                    case "Informações sobre o próximo orador da série na escola do ministério do reino":
                        this.CreateEmail(baseContext
                            .WithDataType(typeof(EscolaMinisterioReinoProgramaDesignacao))
                            .WithAssignment("Name", "EscolaMinisterioReinoProximoOrador")
                        );
                        break;

                    case "Informações sobre o próximo orador da série na assembleia":
                        this.CreateEmail(baseContext
                            .WithDataType(typeof(ParteProgramaDesignacao))
                            .WithAssignment("Name", "AssembleiaProximoOrador")
                        );
                        break;

                    // The congress speaker and substitute templates both bind to CongressoPrograma
                    // and differ only in their assignment pair.
                    case "Informações sobre o próximo orador da série":
                        this.CreateEmail(baseContext
                            .WithDataType(typeof(BusinessObjects.Eventos.Congressos.CongressoPrograma))
                            .WithAssignment("Name", "ProximoOrador")
                        );
                        break;

                    case "Designação como substituto no congresso":
                        this.CreateEmail(baseContext
                            .WithDataType(typeof(BusinessObjects.Eventos.Congressos.CongressoPrograma))
                            .WithAssignment("Name", "EmailSubstituicao")
                        );
                        break;

                    case "Designação de Assistente da Presidência do Congresso":
                        this.CreateEmail(baseContext
                            .WithDataType(typeof(BusinessObjects.Eventos.Congressos.CongressoPessoa))
                            .WithAssignment("Name", "EmailDesignacaoAssistente")
                        );
                        break;

                    // The visit templates from here on all bind to Visita and differ only in the
                    // assignment pair.
                    case "Carta de Designação e Remoção entre visitas":
                        this.CreateEmail(baseContext
                            .WithDataType(typeof(Visita))
                            .WithAssignment("Name", "DesignacaoEntreVisitas")
                        );
                        break;

                    case "Aviso da Visita - Acompanhado":
                        this.CreateEmail(baseContext
                            .WithDataType(typeof(Visita))
                            .WithAssignment("Name", "EmailVisitaAcompanhado")
                        );
                        break;

                    case "Formulários da Visita":
                        this.CreateEmail(baseContext
                            .WithDataType(typeof(Visita))
                            .WithAssignment("Name", "EmailFormularioVisita")
                        );
                        break;

                    case "Aviso da Visita":
                        this.CreateEmail(baseContext
                            .WithDataType(typeof(Visita))
                            .WithAssignment("Name", "EmailVisita")
                        );
                        break;

                    case "Pauta da Visita":
                        this.CreateEmail(baseContext
                            .WithDataType(typeof(Visita))
                            .WithAssignment("Name", "EmailPautaVisita")
                        );
                        break;

                    case "Designação para o programa espiritual do congresso":
                        this.CreateEmail(baseContext
                            .WithDataType(typeof(BusinessObjects.Eventos.Congressos.CongressoPrograma))
                            .WithAssignment("Name", "EmailCongressoDesignacao")
                        );
                        break;

                    case "Designação da Assembleia de Circuito":
                        this.CreateEmail(baseContext
                            .WithDataType(typeof(ParteProgramaDesignacao))
                            .WithAssignment("Name", "EmailDesignacao")
                        );
                        break;

                    case "Designação da Reunião Anual com os Pioneiros":
                        this.CreateEmail(baseContext
                            .WithDataType(typeof(BusinessObjects.RAP.ReuniaoAnualParteProgramaDesignacao))
                            .WithAssignment("Name", "EmailPreDesignacao")
                        );
                        break;

                    case "Designação da Escola do Ministério do Reino":
                        this.CreateEmail(baseContext
                            .WithDataType(typeof(EscolaMinisterioReinoProgramaDesignacao))
                            .WithAssignment("Name", "EmailEscolaMinisterioReino")
                        );
                        break;

                    case "Lembrete Assembleia":
                        this.CreateEmail(baseContext
                            .WithDataType(typeof(AssembleiaParte))
                            .WithAssignment("Name", "EmailLembreteAssembleia")
                        );
                        break;

                    // Aviso da Assembleia and Lembrete Assembleia both bind to AssembleiaParte.
                    // The report with the same name in InserirRelatorios is a separate
                    // ReportDataV2 record.
                    case "Aviso da Assembleia":
                        this.CreateEmail(baseContext
                            .WithDataType(typeof(AssembleiaParte))
                            .WithAssignment("Name", "AvisoAssembleiaEmail")
                        );
                        break;

                    case "Relatório da Visita":
                        this.CreateEmail(baseContext
                            .WithDataType(typeof(Visita))
                            .WithAssignment("Name", "EmailPosVisita")
                        );
                        break;

                    // Escola - Carta Convite also exists as a letter in InserirCartas.
                    // DocumentUpdater rows are keyed by name plus DocumentType, so the e-mail and
                    // the letter keep separate timestamps and separate records.
                    case "Escola - Carta Convite":
                        this.CreateEmail(baseContext
                            .WithDataType(typeof(Schema.TurmaPioneiro))
                            .WithAssignment("Name", "EmailEscola")
                        );
                        break;

                    case "Escola - Carta Designação":
                        this.CreateEmail(baseContext
                            .WithDataType(typeof(Schema.TurmaDesignacao))
                            .WithAssignment("Name", "EmailEscolaDesignacao")
                        );
                        break;
                }
            }
        }

        /// <summary>
        /// Performs the same import as InserirEmails for the .docx files in the Cartas folder,
        /// producing Carta records through CreateCarta. Afterwards it links the default
        /// congregation letter into the configuration if none is set.
        /// </summary>
        private void InserirCartas(Configuracao config)
        {
            var pasta = $"{Util.AppExe()}\\Cartas";
            string mascara = "*.docx";
            foreach (string arquivo in Directory.GetFiles(pasta, mascara))
            {
                string nomeCarta = Path.GetFileNameWithoutExtension(arquivo);
                var info = new FileInfo(arquivo);
                // DocumentType.Carta keeps these timestamps apart from those of e-mail templates
                // that share a file name.
                bool force = this.GetOrCreateDocType(info, DocumentType.Carta).Item2;

                DocumentCreationContext<Carta> baseContext = DocumentCreationContextFactory
                    .CreateCartaContext(config.Session, config)
                    .WithFilename(nomeCarta)
                    .WithForce(force);

                switch (nomeCarta)
                {
                    // Carta para os anciãos is bound to Visita. The same name is looked up again
                    // below to fill CartaAvisoCongregacao.
                    case "Carta para os anciãos":
                        this.CreateCarta(baseContext
                            .WithDataType(typeof(Visita))
                            .WithAssignment("Name", "CartaAvisoCongregacao")
                        );
                        break;

                    case "Carta da Assembleia":
                        this.CreateCarta(baseContext
                            .WithDataType(typeof(AssembleiaParte))
                            .WithAssignment("Name", "AvisoAssembleiaCarta")
                        );
                        break;

                    // Carta Livre is bound to Assembleia and given no assignment, so importing it
                    // writes nothing into the configuration.
                    case "Carta Livre":
                        this.CreateCarta(baseContext
                            .WithDataType(typeof(Assembleia))
                        );
                        break;

                    case "Escola - Carta Convite":
                        this.CreateCarta(baseContext
                            .WithDataType(typeof(Schema.TurmaPioneiro))
                            .WithAssignment("Name", "CartaEscola")
                        );
                        break;
                }
            }

            // Only fills CartaAvisoCongregacao when it is empty, by looking up the letter stored
            // under the name Carta para os anciãos. A letter the user already chose is kept, and
            // nothing happens if that letter does not exist.
            if (config.CartaAvisoCongregacao == null)
            {
                Carta carta = ObjectSpace.GetObjects<Carta>(new BinaryOperator("Name", "Carta para os anciãos")).FirstOrDefault();
                if (carta != null)
                {
                    config.CartaAvisoCongregacao = carta;
                }
            }
        }

        private static bool GetDocTypeForce(string arquivo, DocumentUpdater docUpdate)
        {
            return docUpdate == null || (docUpdate.LastUpdate < File.GetLastWriteTime(arquivo));
        }

        /// <summary>
        /// Tracks each imported file by name and DocumentType and returns the tracking row together
        /// with a force flag. A new row starts at the file's write time with force true. An
        /// existing row moves forward and keeps force true only when the file is newer. For
        /// example, a stored time of 10:00 and a file written at 11:00 give LastUpdate 11:00 and
        /// true; the next run compares 11:00 with 11:00 and returns false.
        /// </summary>
        private (DocumentUpdater, bool) GetOrCreateDocType(FileInfo fileInfo, DocumentType documentType)
        {
            bool force = true;

            // fileInfo.Name includes the extension, so stripping it yields the bare name that the
            // callers also switch on.
            var name = Path.GetFileNameWithoutExtension(fileInfo.Name);

            // A new row is created through the object space but not committed here. It is saved by
            // whichever CommitChanges runs next.
            var document = ObjectSpace.FirstOrDefault<DocumentUpdater>(d => d.Name == name && d.DocumentType == documentType);
            if (document == null)
            {
                document = ObjectSpace.CreateObject<DocumentUpdater>();
                document.Name = name;
                document.DocumentType = documentType;
                document.LastUpdate = fileInfo.LastWriteTime;
            }
            else
            {
                // A file older than the recorded time, for example a restored older copy, also
                // gives false. Only a strictly newer write time triggers a reload.
                if (document.LastUpdate < fileInfo.LastWriteTime)
                {
                    document.LastUpdate = fileInfo.LastWriteTime;
                }
                else
                {
                    force = false;
                }
            }

            return (document, force);
        }

        /// <summary>
        /// Imports every .repx file in the Reports folder as a ReportDataV2. The bound data type is
        /// read from the file's ObjectTypeName attribute, and files whose type cannot be resolved
        /// are skipped. Named cases add assignment pairs, in-place flags or custom actions that
        /// store the report on the configuration or its participations. Any other file is imported
        /// as an in-place report.
        /// </summary>
        private void InserirRelatorios(Configuracao config)
        {
            var pasta = $"{Util.AppExe()}\\Reports";
            string mascara = "*.repx";
            DocumentType docType = DocumentType.Report;

            // As with the other folders, GetFiles throws when the Reports directory is missing,
            // and the exception propagates out of the update.
            foreach (string arquivo in Directory.GetFiles(pasta, mascara))
            {
                string filename = Path.GetFileNameWithoutExtension(arquivo);

                var info = new FileInfo(arquivo);
                bool force = this.GetOrCreateDocType(info, docType).Item2;

                // GetObjectTypeFromFile reads the whole file and returns null when the attribute
                // is absent or the type name cannot be resolved.
                Type dataType = GetObjectTypeFromFile(arquivo);

                if (dataType != null)
                {
                    // One context per file, holding the session, configuration, file name, data
                    // type and force flag. The cases below chain further options onto it.
                    DocumentCreationContext<ReportDataV2> context = DocumentCreationContextFactory
                        .CreateReportContext(config.Session, config)
                        .WithFilename(filename)
                        .WithDataType(dataType)
                        .WithForce(force);

                    // The switch only chooses options. Every case ends by passing a context for
                    // this same file to GetOrCreateReport.
                    switch (filename)
                    {
                        case "Aviso da Visita":
                            this.GetOrCreateReport(context
                                .WithAssignment("DisplayName", "RelatorioAvisoVisita")
                            ); 
                            break;

                        case "Aviso da Assembleia":
                            this.GetOrCreateReport(context
                                .WithAssignment("DisplayName", "RelatorioAvisoAssembleia")
                            );
                            break;

                        case "Relatório da Visita":
                            this.GetOrCreateReport(context
                                .WithAssignment("DisplayName", "RelatorioFinalVisita")
                            );
                            break;

                        case "Substitutos do Congresso":
                            this.GetOrCreateReport(context
                                .WithAssignment("DisplayName", "RelatorioSubstituicao")
                            );
                            break;

                        case "Informação Adicional - Surdos":
                            this.GetOrCreateReport(context
                                .WithAssignment("DisplayName", "InformacaoAdicionalSurdo")
                            );
                            break;

                        case "Carta de Designação e Remoção":
                            this.GetOrCreateReport(context
                                .WithAssignment("DisplayName", "DesigncaoRemocao")
                            );
                            break;

                        // In-place report with a custom action. SetMemberUpdate runs against the
                        // configuration, and the action also sets IsInplaceReport on the report it
                        // receives.
                        case "Relatório Sup. Substituto":
                            this.GetOrCreateReport(context
                                .AsInPlace(true)
                                .WithCustomAssignment<Configuracao>((cfg, report) =>
                                {
                                    context.SetMemberUpdate(cfg, report, filename, "DisplayName", "RelatorioSubstituto");
                                    report.IsInplaceReport = true;
                                })
                            );
                            break;

                        case "Programação da Visita (Atividades)":
                            this.GetOrCreateReport(context
                                .WithAssignment("DisplayName", "ProgramacaoAtividades")
                            );
                            break;

                        case "Programação da Visita (Confidencial)":
                            this.GetOrCreateReport(context
                                .WithAssignment("DisplayName", "ProgramacaoAnciaos")
                            );
                            break;

                        case "Programação da Visita (Quadro)":
                            this.GetOrCreateReport(context
                                .WithAssignment("DisplayName", "Programacao")
                            );
                            break;

                        case "Designação da Assembleia":
                            this.GetOrCreateReport(context
                                .WithAssignment("DisplayName", "DesignacaoAssembleia")
                            );
                            break;

                        case "Programa do Congresso":
                            this.GetOrCreateReport(context
                                .WithAssignment("DisplayName", "ProgramaCongresso")
                            );
                            break;

                        case "Designação de Assistente da Presidência do Congresso":
                            this.GetOrCreateReport(context
                                .WithAssignment("DisplayName", "DesignacaoAssistente")
                            );
                            break;

                        case "Tabela da presidência":
                            this.GetOrCreateReport(context
                                .WithAssignment("DisplayName", "TabelaPresidencia")
                            );
                            break;

                        case "Responsabilidades do Congresso":
                            this.GetOrCreateReport(context
                                .WithAssignment("DisplayName", "RelatorioResponsabilidades")
                            );
                            break;

                        case "Designações de Departamentos para a Assembleia":
                            this.GetOrCreateReport(context
                                .WithAssignment("DisplayName", "DesignacaoDepartamento")
                            );
                            break;

                        // The Oração and Presidência cases scan cfg.Participacoes and act on the
                        // first entry whose Participacao has abbreviation O or P. The ?. operator
                        // keeps entries without a Participacao from throwing. The assembly and
                        // congress variants differ only in the member name passed to
                        // SetMemberUpdate.
                        case "Designação da Assembleia - Oração":
                            this.GetOrCreateReport(context
                                    .WithCustomAssignment<Configuracao>((cfg, report) =>
                                    {
                                        foreach (var participacao in cfg.Participacoes)
                                        {
                                            if (participacao.Participacao?.Abreviatura == "O")
                                            {
                                                context.SetMemberUpdate(participacao, report, filename, "DisplayName", "Designacao");
                                                break;
                                            }
                                        }
                                    })
                            );
                            break;

                        case "Designação da Assembleia - Presidência":
                            this.GetOrCreateReport(context
                                    .WithCustomAssignment<Configuracao>((cfg, report) =>
                                    {
                                        foreach (var participacao in cfg.Participacoes)
                                        {
                                            if (participacao.Participacao?.Abreviatura == "P")
                                            {
                                                context.SetMemberUpdate(participacao, report, filename, "DisplayName", "Designacao");
                                                break;
                                            }
                                        }
                                    })
                            );
                            break;

                        case "Designação do Congresso - Oração":
                            this.GetOrCreateReport(context
                                    .WithCustomAssignment<Configuracao>((cfg, report) =>
                                    {
                                        foreach (var participacao in cfg.Participacoes)
                                        {
                                            if (participacao.Participacao?.Abreviatura == "O")
                                            {
                                                context.SetMemberUpdate(participacao, report, filename, "DisplayName", "DesignacaoCongresso");
                                                break;
                                            }
                                        }
                                    })
                            );
                            break;

                        case "Designação do Congresso - Presidência":
                            this.GetOrCreateReport(context
                                    .WithCustomAssignment<Configuracao>((cfg, report) =>
                                    {
                                        foreach (var participacao in cfg.Participacoes)
                                        {
                                            if (participacao.Participacao?.Abreviatura == "P")
                                            {
                                                context.SetMemberUpdate(participacao, report, filename, "DisplayName", "DesignacaoCongresso");
                                                break;
                                            }
                                        }
                                    })
                            );
                            break;

                        case "Programa da Assembleia de Circuito":
                            this.GetOrCreateReport(context
                                .WithAssignment("DisplayName", "ProgramaAssembleia")
                            );
                            break;

                        // Both annual pioneer meeting program files use the same assignment pair.
                        case "Programa da Reunião Anual com os Pioneiros":
                            this.GetOrCreateReport(context
                                .WithAssignment("DisplayName", "PreProgramaAssembleia")
                            );
                            break;

                        case "Programa da Reunião Especial com os Pioneiros":
                            this.GetOrCreateReport(context
                                .WithAssignment("DisplayName", "PreProgramaAssembleia")
                            );
                            break;

                        case "Programa da Escola do Ministério do Reino":
                            this.GetOrCreateReport(context
                                .WithAssignment("DisplayName", "ProgramaEscolaMinisterioReino")
                            );
                            break;

                        // Here the configuration and every participation are passed to
                        // SetMemberUpdate, not just one matching entry.
                        case "Designação da Reunião Anual com os Pioneiros":
                            this.GetOrCreateReport(context
                                    .WithCustomAssignment<Configuracao>((cfg, report) =>
                                    {
                                        context.SetMemberUpdate(cfg, report, filename, "DisplayName", "DesignacaoPreAssembleia");

                                        foreach (var participacao in cfg.Participacoes)
                                        {
                                            context.SetMemberUpdate(participacao, report, filename, "DisplayName", "PreDesignacao");
                                        }
                                    })
                            );
                            break;

                        case "Designação da Escola do Ministério do Reino":
                            this.GetOrCreateReport(context
                                    .WithCustomAssignment<Configuracao>((cfg, report) =>
                                    {
                                        context.SetMemberUpdate(cfg, report, filename, "DisplayName", "DesignacaoEscolaMinisterioReino");

                                        foreach (var participacao in cfg.Participacoes)
                                        {
                                            context.SetMemberUpdate(participacao, report, filename, "DisplayName", "DesignacaoEscolaMinisteriorReino");
                                        }
                                    })
                            );
                            break;

                        // In-place flag and assignment pair are both chained onto the context for
                        // these reports.
                        case "Reunião com anciãos e servos":
                            this.GetOrCreateReport(context
                                .AsInPlace(true)
                                .WithAssignment("DisplayName", "PautaAnciaos")
                            );
                            break;

                        case "Despesas da Visita":
                            this.GetOrCreateReport(context
                                .AsInPlace(true)
                                .WithAssignment("DisplayName", "RelatorioDespesas")
                            );
                            break;

                        // These reports need no assignment and are imported as in-place reports
                        // only, the same as the default case.
                        case "Qualificados para servir em congressos":
                        case "Relatório a Visita":
                        case "Relação das atividades para enviar para o superintendente de circuito":
                        case "Qualificados para servir em assembleias":
                        case "Lista de Alunos Resumida da ESP":
                        case "Lista de Alunos da ESP":
                        case "Lista de Designações da ESP":
                        case "Relatório de Pessoal":
                            this.GetOrCreateReport(context.AsInPlace(true));
                            break;

                        case "Designação da Escola de Pioneiros":
                            this.GetOrCreateReport(context
                                .AsInPlace(true)
                                .WithAssignment("DisplayName", "RelatorioEscolaDesignacao")
                            );
                            break;

                        // Any .repx file with an unlisted name is still imported, as an in-place
                        // report without an assignment.
                        default:
                            this.GetOrCreateReport(context.AsInPlace(true)); 
                            break;
                    }
                }
            };
        }

        private void SetReportUpdate<TConfig, TObject>(TConfig cfg, TObject report, string displayName, string displayProperty, string reportProperty)
            where TConfig : BaseObject
            where TObject : BaseObject
        {
            if ((report as DevExpress.Xpo.XPBaseObject)?.GetMemberValue(displayProperty).ToString() == displayName)
            {
                (cfg as DevExpress.Xpo.XPBaseObject).SetMemberValue(reportProperty, report);
            }

        }

        private void ApagarRelatorios(string[] reports)
        {
            foreach (var arquivo in reports)
            {
                var name = Path.GetFileNameWithoutExtension(arquivo);

                var report = ObjectSpace.GetObjects<ReportDataV2>(new BinaryOperator("DisplayName", name)).FirstOrDefault();
                if (report != null)
                {
                    ObjectSpace.Delete(report);
                }
            }

            ObjectSpace.CommitChanges();
        }

        /// <summary>
        /// Finds a stored report whose DisplayName equals the file name. When it exists and force
        /// is false, it only reruns the context's assign action and returns it. Otherwise the .repx
        /// file is loaded with XtraReport, serialized to XML and written into Content of a new or
        /// reused ReportDataV2. That report is committed before the assign action runs, so the
        /// action always receives a saved report.
        /// </summary>
        private ReportDataV2 GetOrCreateReport(DocumentCreationContext<ReportDataV2> context)
        {
            // Tenta encontrar o relatório existente
            var report = ObjectSpace.GetObjects<ReportDataV2>(new BinaryOperator("DisplayName", context.Filename)).FirstOrDefault();

            // Se o relatório existe e não é para forçar a atualização, retorna o existente
            if (report != null && !context.Force)
            {
                // Se a ação de atribuição estiver presente, aplica ao relatório existente
                if (context.Config != null && context.AssignAction != null && report.DisplayName == context.Filename)
                {
                    // Even unchanged reports rerun the assign action, so configuration links are
                    // restored on every update without rewriting the layout.
                    context.AssignAction(context.Config, report);
                }
                return report;
            }

            // Se não existe ou deve ser forçado, cria ou atualiza
            string caminhoRelatorio = $"{Util.AppExe()}\\Reports\\{context.Filename}.repx";
            // Throws when the file is gone. The caller found the name in this same folder, so this
            // happens only if the file disappears between the scan and this call.
            if (!File.Exists(caminhoRelatorio))
            {
                throw new Exception($"Relatório '{caminhoRelatorio}' não encontrado!");
            }

            // Loading into an XtraReport and saving again stores the layout in its XML form rather
            // than copying the file bytes.
            var xtraReport = new DevExpress.XtraReports.UI.XtraReport();
            xtraReport.LoadLayout(caminhoRelatorio);

            if (report == null)
            {
                // The data type is passed only when the report is created. An existing report
                // keeps the type it was created with, even if the file's ObjectTypeName has since
                // changed.
                report = new ReportDataV2(context.Session, context.DataType);
            }

            // DisplayName is the lookup key on the next run, so it must stay equal to the file
            // name.
            report.DisplayName = context.Filename;
            // Reapplied on every rewrite, so the stored flag follows the context rather than any
            // earlier value.
            report.IsInplaceReport = context.InPlace;

            using (MemoryStream memoryStream = new())
            {
                xtraReport.SaveLayoutToXml(memoryStream);
                // ToArray copies the written bytes, so Content does not depend on the stream
                // disposed at the end of the block.
                report.Content = memoryStream.ToArray();
            }
            ObjectSpace.CommitChanges();

            // Após criar ou atualizar, aplica a ação de atribuição
            if (context.Config != null && context.AssignAction != null && report.DisplayName == context.Filename)
            {
                context.AssignAction(context.Config, report);
            }

            return report;
        }

        /// <summary>
        /// Extracts the first ObjectTypeName attribute from the file text and resolves it with
        /// Type.GetType. For ObjectTypeName="Ns.Tipo, Asm" the group captures Ns.Tipo, Asm. Without
        /// an assembly part, Type.GetType searches only the calling assembly and the core library.
        /// It returns null rather than throwing when the type is not found.
        /// </summary>
        public Type GetObjectTypeFromFile(string filePath)
        {
            // Lê todo o conteúdo do arquivo
            string fileContent = File.ReadAllText(filePath);

            // Usa uma expressão regular para encontrar o ObjectTypeName
            string pattern = "ObjectTypeName=\"([^\"]+)\"";
            // Regex.Match stops at the first occurrence, so a file with several ObjectTypeName
            // attributes uses the earliest one. The [^"]+ class ends the capture at the closing
            // quote.
            Match match = Regex.Match(fileContent, pattern);

            // Verifica se a correspondência foi encontrada
            if (match.Success)
            {
                // Retorna o tipo capturado
                return Type.GetType(match.Groups[1].Value);
            }

            // Retorna null se o padrão não for encontrado
            return null;
        }

        /// <summary>
        /// Seeds scheduler statuses, labels, working hours and a first recurring agenda when no
        /// SchedulerStatus exists. It then repairs visit types that lack a status or label by
        /// matching their descriptions. The seeding links visit types through SetLabelTipoVisita,
        /// so it depends on the types that InserirTipoVisita created earlier.
        /// </summary>
        private void AtualizarConfiguracao(Configuracao config)
        {

            // The whole block depends on this one count. Five statuses and nine labels are created
            // together, so a database that already has any status gets no labels, hours or agenda
            // from here.
            if (ObjectSpace.GetObjectsCount(typeof(SchedulerStatus)) == 0)
            {

                // Each status and label is added to the configuration's collection as soon as it
                // is created, attaching it to that configuration.
                var livre = ObjectSpace.CreateObject<SchedulerStatus>();
                livre.Descricao = "Livre";
                livre.Cor = System.Drawing.Color.White;
                config.Status.Add(livre);

                var flexivel = ObjectSpace.CreateObject<SchedulerStatus>();
                flexivel.Descricao = "Flexível";
                flexivel.Cor = System.Drawing.Color.DarkTurquoise;
                config.Status.Add(flexivel);

                var ocupado = ObjectSpace.CreateObject<SchedulerStatus>();
                ocupado.Descricao = "Ocupado";
                ocupado.Cor = System.Drawing.Color.Purple;
                config.Status.Add(ocupado);

                var emCasa = ObjectSpace.CreateObject<SchedulerStatus>();
                emCasa.Descricao = "Em Casa";
                emCasa.Cor = System.Drawing.Color.BurlyWood;
                config.Status.Add(emCasa);

                var emCampo = ObjectSpace.CreateObject<SchedulerStatus>();
                emCampo.Descricao = "Em Campo";
                emCampo.Cor = System.Drawing.Color.DarkOrange;
                config.Status.Add(emCampo);

                var visita = ObjectSpace.CreateObject<SchedulerLabel>();
                visita.Descricao = "Visita";
                visita.Cor = System.Drawing.Color.Purple;
                config.Labels.Add(visita);
                // Each label is paired with a status and copied onto the visit type with the given
                // description. If no such type exists, SetLabelTipoVisita skips it.
                SetLabelTipoVisita(visita, ocupado, "Visita Regular");

                var catedraPioneiro = ObjectSpace.CreateObject<SchedulerLabel>();
                catedraPioneiro.Descricao = "Escola de Pioneiros";
                catedraPioneiro.Cor = System.Drawing.Color.DodgerBlue;
                config.Labels.Add(catedraPioneiro);
                SetLabelTipoVisita(catedraPioneiro, ocupado, "Escola de Pioneiros");

                var semanaPioneiro = ObjectSpace.CreateObject<SchedulerLabel>();
                semanaPioneiro.Descricao = "Semana de Pioneiro";
                semanaPioneiro.Cor = System.Drawing.Color.LightGreen;
                config.Labels.Add(semanaPioneiro);
                SetLabelTipoVisita(semanaPioneiro, flexivel, "Semana de Pioneiro");

                var ausencia = ObjectSpace.CreateObject<SchedulerLabel>();
                ausencia.Descricao = "Ausência";
                ausencia.Cor = System.Drawing.Color.DarkOrange;
                config.Labels.Add(ausencia);
                SetLabelTipoVisita(ausencia, livre, "Ausência");

                var celebracao = ObjectSpace.CreateObject<SchedulerLabel>();
                celebracao.Descricao = "Celebração";
                celebracao.Cor = System.Drawing.Color.FromArgb(255, 114, 47, 55);
                config.Labels.Add(celebracao);
                SetLabelTipoVisita(celebracao, flexivel, "Celebração");

                var congregacao = ObjectSpace.CreateObject<SchedulerLabel>();
                congregacao.Descricao = "Eventos";
                congregacao.Cor = System.Drawing.Color.Salmon;
                config.Labels.Add(congregacao);
                // A single Eventos label serves three visit types, all of them with the Flexível
                // status.
                SetLabelTipoVisita(congregacao, flexivel, "Congresso Regional");
                SetLabelTipoVisita(congregacao, flexivel, "Assembleia com Sup. Circuito");
                SetLabelTipoVisita(congregacao, flexivel, "Assembleia com Rep. Betel");

                var atividades = ObjectSpace.CreateObject<SchedulerLabel>();
                atividades.Descricao = "Estudos, Revisitas e Atividades";
                atividades.Cor = System.Drawing.Color.LightSkyBlue;
                config.Labels.Add(atividades);

                var pessoal = ObjectSpace.CreateObject<SchedulerLabel>();
                pessoal.Descricao = "Pessoal";
                pessoal.Cor = System.Drawing.Color.CadetBlue;
                config.Labels.Add(pessoal);

                var rotinaEspiritual = ObjectSpace.CreateObject<SchedulerLabel>();
                rotinaEspiritual.Descricao = "Rotina Espiritual";
                rotinaEspiritual.Cor = System.Drawing.Color.Gold;
                config.Labels.Add(rotinaEspiritual);

                // Visits and assemblies both default to the Ocupado status. Visits use the Visita
                // label and assemblies the Eventos label.
                config.EventStatusVisita = ocupado;
                config.EventStatusAssembleia = ocupado;

                config.EventLegendaVisita = visita;
                config.EventLegendaAssembleia = congregacao;

                // The scheduler day spans 07:00 to 22:00.
                config.HoraInicial = TimeSpan.FromHours(7);
                config.HoraFinal = TimeSpan.FromHours(22);

                // Eventos
                var agenda1 = ObjectSpace.CreateObject<Agenda>();
                // The seeded agenda entry runs on Tuesday from 19:00 to 20:45, which is
                // FromHours(20) plus FromMinutes(45). Its TipoVisita comes from config.TipoVisita,
                // which InserirTipoVisita set on a fresh database.
                agenda1.Assunto = "Reunião do Meio de Semana";
                agenda1.Tipo = EventType.Visita;
                agenda1.TipoVisita = config.TipoVisita;
                agenda1.Apos = true;
                agenda1.Dia = EventDayOfWeek.Tuesday;
                agenda1.Inicio = TimeSpan.FromHours(19);
                agenda1.Fim = TimeSpan.FromHours(20) + TimeSpan.FromMinutes(45);
                agenda1.EventStatus = ocupado;
                agenda1.EventLabel = visita;

                config.Agendas.Add(agenda1);
            }

            // Repair pass that runs on every update. Any TipoVisita lacking a status or label gets
            // the pair matching its description. The label and the status must both be found by
            // description, otherwise the type is left as it is. Descriptions not listed below,
            // such as Reunião Especial com os Pioneiros, are never changed.
            if (ObjectSpace.GetObjects<TipoVisita>().Any(w => w.EventStatus == null || w.EventLegenda == null))
            {
                foreach (var tipoVisita in ObjectSpace.GetObjects<TipoVisita>().Where(w => w.EventStatus == null || w.EventLegenda == null))
                {
                    switch (tipoVisita.Descricao)
                    {
                        // Each case looks its label and status up by description, so renaming a
                        // label or status stops the repair for the types that use it.
                        case "Visita Regular":
                            var label = ObjectSpace.FirstOrDefault<SchedulerLabel>(w => w.Descricao == "Visita");
                            var status = ObjectSpace.FirstOrDefault<SchedulerStatus>(w => w.Descricao == "Ocupado");
                            if (label != null && status != null)
                            {
                                tipoVisita.EventLegenda = label;
                                tipoVisita.EventStatus = status;
                            }
                            break;
                        case "Escola de Pioneiros":
                            var cpLabel = ObjectSpace.FirstOrDefault<SchedulerLabel>(w => w.Descricao == "Escola de Pioneiros");
                            var cpStatus = ObjectSpace.FirstOrDefault<SchedulerStatus>(w => w.Descricao == "Ocupado");
                            if (cpLabel != null && cpStatus != null)
                            {
                                tipoVisita.EventLegenda = cpLabel;
                                tipoVisita.EventStatus = cpStatus;
                            }
                            break;
                        case "Semana de Pioneiro":
                            var spLabel = ObjectSpace.FirstOrDefault<SchedulerLabel>(w => w.Descricao == "Semana de Pioneiro");
                            var spStatus = ObjectSpace.FirstOrDefault<SchedulerStatus>(w => w.Descricao == "Flexível");
                            if (spLabel != null && spStatus != null)
                            {
                                tipoVisita.EventLegenda = spLabel;
                                tipoVisita.EventStatus = spStatus;
                            }
                            break;
                        case "Ausência":
                            var ausenciaLabel = ObjectSpace.FirstOrDefault<SchedulerLabel>(w => w.Descricao == "Ausência");
                            var ausenciaStatus = ObjectSpace.FirstOrDefault<SchedulerStatus>(w => w.Descricao == "Livre");
                            if (ausenciaLabel != null && ausenciaStatus != null)
                            {
                                tipoVisita.EventLegenda = ausenciaLabel;
                                tipoVisita.EventStatus = ausenciaStatus;
                            }
                            break;
                        case "Celebração":
                            var celebracaoLabel = ObjectSpace.FirstOrDefault<SchedulerLabel>(w => w.Descricao == "Celebração");
                            var celebracaoStatus = ObjectSpace.FirstOrDefault<SchedulerStatus>(w => w.Descricao == "Flexível");
                            if (celebracaoLabel != null && celebracaoStatus != null)
                            {
                                tipoVisita.EventLegenda = celebracaoLabel;
                                tipoVisita.EventStatus = celebracaoStatus;
                            }
                            break;
                        case "Congresso Regional":
                        case "Assembleia com Sup. Circuito":
                        case "Assembleia com Rep. Betel":
                            var eventLabel = ObjectSpace.FirstOrDefault<SchedulerLabel>(w => w.Descricao == "Eventos");
                            var eventStatus = ObjectSpace.FirstOrDefault<SchedulerStatus>(w => w.Descricao == "Flexível");
                            if (eventLabel != null && eventStatus != null)
                            {
                                tipoVisita.EventLegenda = eventLabel;
                                tipoVisita.EventStatus = eventStatus;
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Copies a label and status onto the first visit type with the given description, and does
        /// nothing when no such type exists.
        /// </summary>
        private void SetLabelTipoVisita(SchedulerLabel label, SchedulerStatus status, string descricao)
        {
            var tipoVisita = ObjectSpace.GetObjects<TipoVisita>().FirstOrDefault(f => f.Descricao == descricao);
            if (tipoVisita != null)
            {
                tipoVisita.EventLegenda = label;
                tipoVisita.EventStatus = status;
            }
        }

        /// <summary>
        /// Creates privilege descriptions only when the table is empty. They are saved by the final
        /// commit in CargaInicial.
        /// </summary>
        private void InserirPrivilegios()
        {
            if (ObjectSpace.GetObjectsCount(typeof(Privilegio)) == 0)
            {
                // Nine fixed descriptions. No lookup by description is done, so the empty-table
                // check is the only guard against duplicates.
                var privilegios = new string[] { "Missionário em Campo", "COLIH", "Porta Voz", "VTM", "LDC", "Coordenador", "Secretário",
                "Sup. de Assembleia", "Sup. de Assembleia Ajudante" };

                foreach (var n in privilegios)
                {
                    var privilegio = ObjectSpace.CreateObject<Privilegio>();
                    privilegio.Descricao = n;
                }
            }
        }

        /// <summary>
        /// Creates 23 timer styles with fixed Oids when none exist, so every database holds the
        /// same identifier for each label. The dictionary initializer throws ArgumentException if a
        /// key repeats, so any new style needs a Guid of its own.
        /// </summary>
        private void InserirMeetingTimerStyles()
        {
            if (ObjectSpace.GetObjectsCount(typeof(MeetingTimerStyle)) == 0)
            {
                var estilos = new Dictionary<Guid, string>
                {
                    { Guid.Empty, "NENHUM" },
                    { new Guid("e9a2297a-1b6a-48db-862c-9f0576d0e199"), "OCULTAR" },

                    { new Guid("91a29dc2-d8e2-4d9e-bdf4-90d982f3d0e3"), "DISCURSO PÚBLICO" },
                    { new Guid("1af56d18-601d-4cb9-8d12-e4cd4624b9c1"), "A SENTINELA" },
                    { new Guid("672b5ccf-4ecb-4a52-9076-cdb36624452a"), "TESOUROS DA PALAVRA DE DEUS" },
                    { new Guid("428165b1-5099-4c6b-ba9f-dbae17ccf222"), "FAÇA SEU MELHOR NO MINISTÉRIO" },
                    { new Guid("4d6050d8-d522-4e28-992a-0fb7bb7aa2c0"), "NOSSA VIDA CRISTÃ" },

                    { new Guid("4e90cfb3-518a-4ad0-b9e8-02e4b96c8039"), "SÉRIE DE DISCURSOS" },
                    { new Guid("d7cd6f2c-3e23-4e1b-83dd-48b0c318f4f5"), "ENTREVISTAS" },
                    { new Guid("14c498a5-7c27-4c58-97d6-535c860b0d44"), "EXPERIÊNCIAS" },
                    { new Guid("55fc0e2b-1899-4e46-9b78-9ebf7316e7f7"), "PARTES" },
                    { new Guid("e9a2297a-1b6a-48db-862c-9f0576d0e1db"), "SEÇÃO" },
                    { new Guid("e9a2297a-1b6a-48db-862c-9f0576d0e191"), "EVENTO" },
                    { new Guid("e9a2297a-1b6a-48db-862c-9f0576d0e192"), "CÂNTICO" },

                    { new Guid("e9a2297a-1b6a-48db-862c-9f0576d0e1d1"), "Personalizado 1" },
                    { new Guid("e9a2297a-1b6a-48db-862c-9f0576d0e1d2"), "Personalizado 2" },
                    { new Guid("e9a2297a-1b6a-48db-862c-9f0576d0e1d3"), "Personalizado 3" },
                    { new Guid("e9a2297a-1b6a-48db-862c-9f0576d0e1d4"), "Personalizado 4" },
                    { new Guid("e9a2297a-1b6a-48db-862c-9f0576d0e1d5"), "Personalizado 5" },
                    { new Guid("e9a2297a-1b6a-48db-862c-9f0576d0e1d6"), "Personalizado 6" },
                    { new Guid("e9a2297a-1b6a-48db-862c-9f0576d0e1d7"), "Personalizado 7" },
                    { new Guid("e9a2297a-1b6a-48db-862c-9f0576d0e1d8"), "Personalizado 8" },
                    { new Guid("e9a2297a-1b6a-48db-862c-9f0576d0e1d9"), "Personalizado 9" },
                };

                foreach (var estilo in estilos)
                {
                    var m = ObjectSpace.CreateObject<MeetingTimerStyle>();
                    // Oid is assigned right after creation and before the object is saved, so the
                    // row is stored under the Guid listed above.
                    m.Oid = estilo.Key;
                    m.Label = estilo.Value;
                }
            }
        }

        /// <summary>
        /// Renames the old Curso de Pioneiro type first. On an empty table it then seeds nine visit
        /// types; on an existing table it points config.TipoVisita at Visita Regular if the setting
        /// is unset.
        /// </summary>
        private void InserirTipoVisita(Configuracao config)
        {
            // The rename runs before the count, so the description lookups in
            // AtualizarConfiguracao and SetLabelTipoVisita find the type under its new name. Only
            // the first matching type is renamed.
            var cpLabel = ObjectSpace.FirstOrDefault<TipoVisita>(f => f.Descricao == "Curso de Pioneiro");
            if (cpLabel != null)
            {
                cpLabel.Descricao = "Escola de Pioneiros";
            }

            if (ObjectSpace.GetObjectsCount(typeof(TipoVisita)) == 0)
            {
                var visita = ObjectSpace.CreateObject<TipoVisita>();
                visita.Descricao = "Visita Regular";
                // Visita Regular is the only seeded type with Visita set to true, and it becomes
                // the configuration's default type.
                visita.Visita = true;
                config.TipoVisita = visita;

                var reunaoEspecial = ObjectSpace.CreateObject<TipoVisita>();
                reunaoEspecial.Descricao = "Reunião Especial com os Pioneiros";
                reunaoEspecial.Visita = false;

                var pioneiroEscola = ObjectSpace.CreateObject<TipoVisita>();
                pioneiroEscola.Descricao = "Escola de Pioneiros";
                pioneiroEscola.Visita = false;

                var reuniao = ObjectSpace.CreateObject<TipoVisita>();
                reuniao.Descricao = "Semana de Pioneiro";
                reuniao.Visita = false;

                var ausencia = ObjectSpace.CreateObject<TipoVisita>();
                ausencia.Descricao = "Ausência";
                ausencia.Visita = false;

                var celebracao = ObjectSpace.CreateObject<TipoVisita>();
                celebracao.Descricao = "Celebração";
                celebracao.Visita = false;

                var congresso = ObjectSpace.CreateObject<TipoVisita>();
                congresso.Descricao = "Congresso Regional";
                congresso.Visita = false;

                var assembleia = ObjectSpace.CreateObject<TipoVisita>();
                assembleia.Descricao = "Assembleia com Sup. Circuito";
                assembleia.Visita = false;

                var circuitoBetelita = ObjectSpace.CreateObject<TipoVisita>();
                circuitoBetelita.Descricao = "Assembleia com Rep. Betel";
                circuitoBetelita.Visita = false;
            }

            else if (config.TipoVisita == null)
            {
                // If no Visita Regular type exists, config.TipoVisita stays null.
                var tipo = ObjectSpace.GetObjects<TipoVisita>().FirstOrDefault(f => f.Descricao == "Visita Regular");
                if (tipo != null)
                {
                    config.TipoVisita = tipo;
                }
            }
        }

        /// <summary>
        /// Upserts hymns 1 to 161 by Numero whenever the stored count is not exactly 161. For
        /// example, with 150 stored, the 11 missing numbers are created and the 150 existing titles
        /// are rewritten from the table. Rows beyond those numbers are never removed.
        /// </summary>
        private void InserirCanticos()
        {
            if (ObjectSpace.GetObjectsCount(typeof(Cantico)) != 161)
            {
                var canticos = new Dictionary<int, string>
                {
                    { 1, "As qualidades de Jeová" },
                    { 2, "Teu nome é Jeová" },
                    { 3, "Jeová, minha força e esperança" },
                    { 4, "“Jeová é o meu Pastor”" },
                    { 5, "As obras maravilhosas de Deus" },
                    { 6, "Os céus declaram a glória de Deus" },
                    { 7, "Jeová, nossa força e poder" },
                    { 8, "Jeová é um refúgio" },
                    { 9, "Jeová é nosso Rei" },
                    { 10, "A Jeová vou agradecer!" },
                    { 11, "A criação dá glória a Jeová" },
                    { 12, "Nosso grandioso Deus, Jeová" },
                    { 13, "Cristo, o nosso exemplo" },
                    { 14, "O novo Rei da Terra" },
                    { 15, "Louve o Filho de Jeová!" },
                    { 16, "Jeová escolheu nosso Rei" },
                    { 17, "“Eu quero!”" },
                    { 18, "Obrigado pelo resgate!" },
                    { 19, "A Ceia do Senhor" },
                    { 20, "Jeová nos deu o seu melhor" },
                    { 21, "Vou buscar primeiro o Reino" },
                    { 22, "Que venha o Reino de Deus!" },
                    { 23, "Jeová começou a reinar!" },
                    { 24, "Venham para o monte de Jeová!" },
                    { 25, "Os filhos ungidos de Jeová" },
                    { 26, "“Se fez por meus irmãos, você fez por mim”" },
                    { 27, "A vitória dos filhos de Deus" },
                    { 28, "Quem pode ser amigo de Jeová?" },
                    { 29, "Que nossa vida dê honra ao teu nome!" },
                    { 30, "Meu Deus, meu Amigo e Pai" },
                    { 31, "Ande com Deus" },
                    { 32, "Escolha o lado de Jeová!" },
                    { 33, "Deixe Jeová levar seus fardos" },
                    { 34, "Andarei em integridade" },
                    { 35, "O que é mais importante" },
                    { 36, "Proteja o coração" },
                    { 37, "Amo a Jeová de todo o coração" },
                    { 38, "Jeová vai te dar força" },
                    { 39, "Um bom nome" },
                    { 40, "Você já decidiu?" },
                    { 41, "Escuta minha oração" },
                    { 42, "Minha oração a Jeová" },
                    { 43, "Uma oração de agradecimento" },
                    { 44, "Oração de um servo aflito" },
                    { 45, "Os pensamentos do meu coração" },
                    { 46, "Obrigado, Jeová" },
                    { 47, "Sempre a Deus vou orar" },
                    { 48, "Caminhamos sempre com Jeová" },
                    { 49, "Como alegrar a Jeová" },
                    { 50, "Minha oração de dedicação" },
                    { 51, "Dedicamos nossa vida a Jeová" },
                    { 52, "Nossa dedicação" },
                    { 53, "Pronto para pregar" },
                    { 54, "“Este é o caminho”" },
                    { 55, "Nada temam, meus amados!" },
                    { 56, "Faça da verdade a sua vida" },
                    { 57, "Pregue a todo tipo de pessoas" },
                    { 58, "Procuramos os amigos da paz" },
                    { 59, "Vamos louvar a Jeová!" },
                    { 60, "A mensagem de vida" },
                    { 61, "Avancem, Testemunhas!" },
                    { 62, "O novo cântico" },
                    { 63, "Somos Testemunhas de Jeová!" },
                    { 64, "Participamos com alegria na colheita" },
                    { 65, "Confiantes, nós vamos continuar!" },
                    { 66, "Vamos declarar as boas novas" },
                    { 67, "“Pregue a palavra”" },
                    { 68, "Plantando a semente do Reino" },
                    { 69, "Continue pregando!" },
                    { 70, "Procurem os merecedores" },
                    { 71, "Marchamos com Jeová" },
                    { 72, "Pregar as verdades do Reino" },
                    { 73, "Dá-nos coragem" },
                    { 74, "A canção do Reino" },
                    { 75, "‘Estou aqui!’" },
                    { 76, "Um sentimento especial" },
                    { 77, "Luz num mundo sombrio" },
                    { 78, "Ensine a verdade com amor" },
                    { 79, "Ensine-os a se manter firmes" },
                    { 80, "“Provem e vejam que Jeová é bom”" },
                    { 81, "A vida de um pioneiro" },
                    { 82, "‘Deixe a luz brilhar’" },
                    { 83, "“De casa em casa”" },
                    { 84, "Vamos fazer nosso melhor" },
                    { 85, "Sejam bem-vindos!" },
                    { 86, "As reuniões são o nosso lugar" },
                    { 87, "As reuniões nos encorajam" },
                    { 88, "Os teus caminhos quero entender" },
                    { 89, "Escute, obedeça e seja abençoado" },
                    { 90, "“Encorajando uns aos outros”" },
                    { 91, "Construímos com amor" },
                    { 92, "Um lugar que leva teu nome" },
                    { 93, "Abençoa nossas reuniões" },
                    { 94, "Muito obrigado pela Bíblia" },
                    { 95, "A luz clareia mais e mais" },
                    { 96, "O livro de Deus é um tesouro" },
                    { 97, "A Palavra de Deus nos ajuda a viver" },
                    { 98, "A Bíblia, um presente de Deus" },
                    { 99, "Muitos irmãos ao meu lado" },
                    { 100, "Vamos ser hospitaleiros!" },
                    { 101, "Servimos a Jeová em união" },
                    { 102, "Ajude os que estão fracos" },
                    { 103, "Os anciãos são um presente de Jeová" },
                    { 104, "Espírito santo — um presente de Deus" },
                    { 105, "“Deus é amor”" },
                    { 106, "Amor — a qualidade que é sem igual" },
                    { 107, "Jeová — o exemplo perfeito de amor" },
                    { 108, "O amor leal de Jeová" },
                    { 109, "Mostre amor de coração" },
                    { 110, "“A alegria que vem de Jeová”" },
                    { 111, "Nossos motivos de alegria" },
                    { 112, "Jeová, Deus de paz" },
                    { 113, "A paz que vem de Deus" },
                    { 114, "Seja paciente" },
                    { 115, "A paciência de Deus é salvação" },
                    { 116, "A força da bondade" },
                    { 117, "A qualidade da bondade" },
                    { 118, "Jeová, a ti pedimos mais fé" },
                    { 119, "Temos que ter fé" },
                    { 120, "Seja humilde como Jesus" },
                    { 121, "Precisamos ter autodomínio" },
                    { 122, "Vamos continuar firmes!" },
                    { 123, "Obedecemos a Jeová e à sua organização" },
                    { 124, "Sempre leais" },
                    { 125, "“Felizes os misericordiosos”" },
                    { 126, "Sempre fortes, firmes e despertos" },
                    { 127, "Que tipo de pessoa eu devo ser" },
                    { 128, "Persevere até o fim" },
                    { 129, "Eu vou perseverar" },
                    { 130, "Vamos perdoar uns aos outros" },
                    { 131, "O que Jeová uniu" },
                    { 132, "Nós somos um" },
                    { 133, "Quero ser um jovem leal" },
                    { 134, "Os filhos são uma herança de Deus" },
                    { 135, "“Seja sábio, meu filho”" },
                    { 136, "Jeová o recompensará" },
                    { 137, "Mulheres fiéis" },
                    { 138, "A beleza dos cabelos brancos" },
                    { 139, "Imagine a si mesmo no Paraíso" },
                    { 140, "Vida eterna, enfim!" },
                    { 141, "O milagre da vida" },
                    { 142, "A esperança que nos dá coragem" },
                    { 143, "Continue ativo e desperto!" },
                    { 144, "Olhe para as bênçãos!" },
                    { 145, "Deus prometeu um paraíso" },
                    { 146, "“Estou fazendo novas todas as coisas”" },
                    { 147, "A vida eterna — que bela promessa!" },
                    { 148, "Jeová é nosso Salvador" },
                    { 149, "Um cântico de vitória" },
                    { 150, "Busquem a Deus para obter livramento" },
                    { 151, "Ele chamará" },
                    { 152, "Um lugar para teu louvor" },
                    { 153, "Jeová, me dá coragem" },
                    { 154, "Eterno amor" },
                    { 155, "Nossa alegria eterna" },
                    { 156, "Olhar com fé" },
                    { 157, "Paz, enfim!" },
                    { 158, "‘Não vai se atrasar!’" },
                    { 159, "Toda a glória vou te dar" },
                    { 160, "As boas novas sobre Jesus" },
                    { 161, "Fazer tua vontade é o meu prazer" },
                };

                foreach (var cantico in canticos)
                {
                    // Matches on Numero, so an existing row keeps its Oid and only its number and
                    // title are rewritten.
                    var m = ObjectSpace.FirstOrDefault<Cantico>(u => u.Numero == cantico.Key);
                    if (m == null)
                    {
                        m = ObjectSpace.CreateObject<Cantico>();
                    }
                    m.Numero = cantico.Key;
                    m.Descricao = cantico.Value;
                }
            }
        }

        /// <summary>
        /// Delegates activity-type seeding to AtividadesUpdater. It then deletes the
        /// ParteProgramaDesignacoes rows whose Designado equals a fixed Guid, using SQL sent
        /// through the XPO session.
        /// </summary>
        private void InserirTiposEAtividades()
        {
            var atividades = new AtividadesUpdater(ObjectSpace);
            atividades.Atualizar();
            // The as cast yields null for any object space that is not an XPObjectSpace, and
            // reading Session then throws NullReferenceException.
            var session = (ObjectSpace as XPObjectSpace).Session;
            // Raw SQL goes around the object space, so no business-object logic runs for the
            // deleted rows.
            session.ExecuteNonQuery("delete from ParteProgramaDesignacoes Where Designado = '349f2f1d-2c2e-40b1-9ff4-b650f3b05371'");
        }

        /// <summary>
        /// Seeds six participation kinds on an empty table. It then makes sure Presidência (P) and
        /// Oração (O) exist, checking by description, and commits.
        /// </summary>
        private void InserirEventoParticipacao()
        {
            if (ObjectSpace.GetObjectsCount(typeof(Participacao)) == 0)
            {
                var demonstracao = ObjectSpace.CreateObject<Participacao>();
                demonstracao.Descricao = "Demonstração";
                demonstracao.Abreviatura = "D";

                var entrevista = ObjectSpace.CreateObject<Participacao>();
                entrevista.Descricao = "Entrevista";
                entrevista.Abreviatura = "E";

                var entrevistaDemonstracao = ObjectSpace.CreateObject<Participacao>();
                entrevistaDemonstracao.Descricao = "Entrevista e Demonstração";
                entrevistaDemonstracao.Abreviatura = "E/D";

                var monologo = ObjectSpace.CreateObject<Participacao>();
                monologo.Descricao = "Monólogo";
                monologo.Abreviatura = "M";

                var presidencia = ObjectSpace.CreateObject<Participacao>();
                presidencia.Descricao = "Presidência";
                presidencia.Abreviatura = "P";

                var oracao = ObjectSpace.CreateObject<Participacao>();
                oracao.Descricao = "Oração";
                oracao.Abreviatura = "O";
            }

            // Adiciona as participações caso não tenha.

            if (ObjectSpace.FirstOrDefault<Participacao>(u => u.Descricao == "Presidência") == null)
            {
                // Presidência and Oração are checked by description, not by abbreviation. A row
                // renamed but still carrying P or O therefore leads to an extra entry.
                var presidencia = ObjectSpace.CreateObject<Participacao>();
                presidencia.Descricao = "Presidência";
                presidencia.Abreviatura = "P";
            }

            if (ObjectSpace.FirstOrDefault<Participacao>(u => u.Descricao == "Oração") == null)
            {
                var oracao = ObjectSpace.CreateObject<Participacao>();
                oracao.Descricao = "Oração";
                oracao.Abreviatura = "O";
            }

            // Saves the participations before ConfigurarParticipacoes, the next step, queries them
            // by abbreviation.
            ObjectSpace.CommitChanges();
        }

        /// <summary>
        /// Seeds 14 assembly departments when none exist. Then, when no DepartamentoParte exists,
        /// it creates one for each department for every Parte whose circuit is active, copying the
        /// department's coordinator and permanent helpers. For example, 2 active parts and 14
        /// stored departments give 28 DepartamentoParte rows.
        /// </summary>
        private void InserirDepartamentos()
        {
            if (ObjectSpace.GetObjectsCount(typeof(Departamento)) == 0)
            {
                // The keys become Ordem and jump from 12 to 22, so ordering follows these numbers
                // rather than list position. The boolean sets SupAjudante.
                var departamentos = new Dictionary<int, (string Nome, bool SupAjudante)>
                {
                    { 1, ("Contas", false) },
                    { 2, ("Indicadores", false) },
                    { 3, ("Limpeza", false) },
                    { 4, ("Primeiros Socorros", false) },
                    { 5, ("Estacionamento", false) },
                    { 6, ("Hospedagem", false) },
                    { 7, ("Interpretação Tátil", false) },
                    { 8, ("Áudio e Vídeo", true) },
                    { 9, ("Batismo", true) },
                    { 10, ("Montagem", true) },
                    { 11, ("Achados e Perdidos e Guarda-Volumes", true) },
                    { 12, ("Transporte e Equipamentos", true) },
                    { 22, ("Vigilância", true) },
                    { 23, ("Segurança", true) },
                };

                foreach (var item in departamentos)
                {
                    var dpto = ObjectSpace.CreateObject<Departamento>();
                    dpto.Ordem = item.Key;
                    dpto.Descricao = item.Value.Nome;
                    dpto.SupAjudante = item.Value.SupAjudante;
                    // Every seeded department is marked for assemblies.
                    dpto.Assembleia = true;
                }
            }

            if (ObjectSpace.GetObjectsCount(typeof(DepartamentoParte)) == 0)
            {
                var departamentos = ObjectSpace.GetObjects<Departamento>();
                var partes = ObjectSpace.GetObjects<Parte>(CriteriaOperator.Parse("Circuito.Ativo = true"));

                foreach (var parte in partes)
                {
                    foreach (var departamento in departamentos)
                    {
                        var p = ObjectSpace.CreateObject<DepartamentoParte>();
                        p.Departamento = departamento;
                        p.Parte = parte;
                        p.Coordenador = departamento.Coordenador;

                        // Each permanent helper of the department gets its own
                        // DepartamentoParteAjudantePermanente row, so the part's helper list is
                        // separate from the department's list.
                        foreach (var ajudante in departamento.Ajudantes)
                        {
                            var a = ObjectSpace.CreateObject<DepartamentoParteAjudantePermanente>();
                            a.Ajudante = ajudante.Ajudante;
                            p.Ajudantes.Add(a);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same flow as CreateEmail, but for letters. An existing letter is reused when
        /// not forced; otherwise the .docx bytes are loaded into a new or existing Carta and Data
        /// is stamped with today's date. Unlike CreateEmail it does not commit, so the changes are
        /// saved by a later commit.
        /// </summary>
        private Carta CreateCarta(DocumentCreationContext<Carta> context)
        {
            // Tenta encontrar o documento existente
            var documento = ObjectSpace.GetObjects<Carta>(new DevExpress.Data.Filtering.BinaryOperator("Name", context.Filename)).FirstOrDefault();

            if (documento != null && !context.Force)
            {
                if (context.Config != null && context.AssignAction != null && documento.Name == context.Filename)
                {
                    // Rerun for unchanged letters too, so the configuration link is restored
                    // without reloading the template.
                    context.AssignAction(context.Config, documento);
                }
                return documento;
            }

            // The path is rebuilt from Util.AppExe() and the file name, with .docx appended here,
            // so Filename must be the bare name.
            var filePath = $"{Util.AppExe()}\\Cartas\\{context.Filename}.docx";
            if (!File.Exists(filePath))
            {
                throw new Exception($"Carta '{filePath}' não encontrada!");
            }

            // Cria ou atualiza o documento
            if (documento == null)
            {
                documento = ObjectSpace.CreateObject<Carta>();
            }

            documento.Template = File.ReadAllBytes(filePath);
            documento.Name = context.Filename;
            documento.DataType = context.DataType;
            // DateTime.Now.Date drops the time of day, so Data records only the day the template
            // was last loaded.
            documento.Data = DateTime.Now.Date;

            if (context.Config != null && context.AssignAction != null && documento.Name == context.Filename)
            {
                context.AssignAction(context.Config, documento);
            }

            return documento;
        }

        /// <summary>
        /// Finds a ModeloEmail whose Name equals the file name. When the template exists and force
        /// is false, it runs the assign action and returns it. Otherwise it reads the .docx bytes
        /// into Template, sets the name and data type, commits, and only then runs the assign
        /// action.
        /// </summary>
        private ModeloEmail CreateEmail(DocumentCreationContext<ModeloEmail> context)
        {
            // Tenta encontrar o documento existente
            var documento = ObjectSpace.GetObjects<ModeloEmail>(new DevExpress.Data.Filtering.BinaryOperator("Name", context.Filename)).FirstOrDefault();

            if (documento != null && !context.Force)
            {
                if (context.Config != null && context.AssignAction != null && documento.Name == context.Filename)
                {
                    context.AssignAction(context.Config, documento);
                }
                return documento;
            }

            var filePath = $"{Util.AppExe()}\\Emails\\{context.Filename}.docx";
            if (!File.Exists(filePath))
            {
                // Thrown only if the file vanished after InserirEmails listed it, since the
                // callers take the name from the same folder.
                throw new Exception($"Modelo de Email '{filePath}' não encontrado!");
            }

            // Cria ou atualiza o documento
            if (documento == null)
            {
                documento = ObjectSpace.CreateObject<ModeloEmail>();
            }

            documento.Template = File.ReadAllBytes(filePath);
            documento.Name = context.Filename;
            documento.DataType = context.DataType;
            // Committing before the assign action means a newly created template is already saved
            // when it is stored on the configuration.
            ObjectSpace.CommitChanges();

            if (context.Config != null && context.AssignAction != null && documento.Name == context.Filename)
            {
                context.AssignAction(context.Config, documento);
            }

            return documento;
        }

        /// <summary>
        /// Purges soft-deleted rows and compacts the database. It covers each persistent class with
        /// a table from an assembly whose name contains CircuitManager, plus the ReportDataV2 and
        /// DashboardData tables. In those it deletes rows whose GCRecord is set, the column XPO
        /// uses to mark deferred deletions. It then runs VACUUM, REINDEX and ANALYZE.
        /// </summary>
        public void OptimizeDatabase()
        {
            // Same cast as in InserirTiposEAtividades: any object space other than XPObjectSpace
            // makes the Session access throw NullReferenceException.
            var session = (ObjectSpace as XPObjectSpace).Session;
            var dictionary = session.Dictionary;

            foreach (var type in dictionary.Classes)
            {
                var ci = type as DevExpress.Xpo.Metadata.ReflectionClassInfo;

                // Classes without a table, or that are not a ReflectionClassInfo, are skipped.
                if (ci?.Table == null) continue;

                // String.Contains is case-sensitive here, so only assembly names holding
                // CircuitManager in exactly this casing match.
                if (ci.AssemblyName.Contains("CircuitManager") || ci.TableName == "ReportDataV2" || ci.TableName == "DashboardData")
                {
                    // Errors are swallowed per table, so a table that lacks a GCRecord column or
                    // rejects the delete does not stop the others.
                    try
                    {
                        // Rows with GCRecord set are the ones XPO already hides from queries.
                        // Removing them makes the deletion permanent, beyond recovery through the
                        // application.
                        session.ExecuteNonQuery($"delete from {ci.TableName} where GCRecord is not null");
                    }
                    catch { }
                }
            }

            // These maintenance commands run after all deletes, so the freed space is reclaimed
            // and statistics reflect the purged tables. Unlike the deletes they are not wrapped,
            // so a database that rejects any of them throws here.
            session.ExecuteNonQuery($"VACUUM;");
            session.ExecuteNonQuery($"REINDEX;");
            session.ExecuteNonQuery($"ANALYZE;");
        }

        /// <summary>
        /// Runs before XAF updates the schema and adds nothing to the base behaviour.
        /// </summary>
        public override void UpdateDatabaseBeforeUpdateSchema()
        {
            base.UpdateDatabaseBeforeUpdateSchema();
        }
    }
}
