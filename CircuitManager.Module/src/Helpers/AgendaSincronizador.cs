namespace CircuitManager.Module.Helpers
{
    using System;
    using DevExpress.ExpressApp;
    using DevExpress.ExpressApp.Xpo;
    using static DevExpress.Persistent.Base.Tracing;
    using DevExpress.Xpo;

    /// <summary>Ponto único de sincronização da agenda gerada (tarefas + resource + eventos + purga).</summary>
    public static class AgendaSincronizador
    {
        /// <summary>
        /// Gera os eventos da semana e sincroniza com o calendário.
        /// </summary>
        public static ResultadoSincronizacao Sincronizar(IObjectSpace objectSpace, DateTime agora)
        {
            // A null agenda means there is nothing to sync, and the purge does not run in that
            // case.
            AgendaPlanejada agenda = new EventGenerator().GerarEventos(objectSpace, agora);
            if (agenda == null) return ResultadoSincronizacao.Nenhum;

            ResultadoSincronizacao resultado = new EventProcessor(agenda, objectSpace).Processar(agora);
            // Changes are committed before the purge, so the raw SQL works on rows already saved.
            if (objectSpace.IsModified) { objectSpace.CommitChanges(); }
            PurgarExcluidos(objectSpace);
            return resultado;
        }

        /// <summary>Remove de vez o que a exclusão do usuário jogou na Lixeira (nada deve ficar lá para a sincronização).</summary>
        public static void PurgarExcluidos(IObjectSpace objectSpace)
        {
            // The SQL is written for the XPO session, so other object space types are skipped
            // without error.
            if (objectSpace is not XPObjectSpace xpView) return;

            // Antes de apagar os itens, retira-os da coleção do Resource (tabela join).
            string[] sqls = {
                "DELETE FROM [ResourceResources_EventEvents] WHERE [Events] IN " +
                "(SELECT c.[Oid] FROM [Compromissos] c INNER JOIN [Event] e ON e.[Oid] = c.[Oid] " +
                "WHERE e.[GCRecord] IS NOT NULL)",
                "DELETE FROM [Event] WHERE [Oid] IN " +
                "(SELECT c.[Oid] FROM [Compromissos] c INNER JOIN [Event] e ON e.[Oid] = c.[Oid] " +
                "WHERE e.[GCRecord] IS NOT NULL)",
                "DELETE FROM [Compromissos] WHERE [Oid] NOT IN (SELECT [Oid] FROM [Event])"
            };
            // The statements must run in this order: join rows, then Event rows, then orphaned
            // Compromissos. Each failure is logged and the next statement still runs.
            foreach (string sql in sqls)
            {
                try { xpView.Session.ExecuteNonQuery(sql); }
                catch (System.Exception ex) { Tracer.LogError(ex); }
            }
        }
    }
}
