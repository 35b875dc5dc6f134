/*
 * Contract for one program item: its number, theme, start as a TimeSpan, duration, participation,
 * style and several display flags. EscolaMinisterioReinoProgramaDesignacao exposes its Programa
 * through it.
 */
using DevExpress.Xpo;
using System;

namespace CircuitManager.Module.BusinessObjects.Eventos
{
    public interface IMeetingTimerPrograma
    {
        bool Destacar 
        { 
            get; 
            set; 
        }
        /// <summary>
        /// Duracao is a bare int, and the interface fixes no unit for it.
        /// </summary>
        int Duracao
        {
            get; 
            set; 
        }
        bool Exibir 
        { 
            get;
            set;
        }
        bool ExibirDetalhes 
        { 
            get; 
            set; 
        }
        bool ExibirHora 
        { 
            get; 
            set; 
        }
        TimeSpan Inicio 
        {
            get;
            set;
        }
        int Numero 
        { 
            get; 
            set; 
        }
        Participacao Participacao 
        { 
            get; 
            set;
        }
        string Tema
        {
            get; 
            set;
        }

        MeetingTimerStyle Estilo
        {
            get; 
            set;
        }
    }
}
