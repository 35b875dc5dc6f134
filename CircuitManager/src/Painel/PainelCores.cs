using System;
using System.Drawing;
using CircuitManager.Module.Painel;
using DevExpress.LookAndFeel;
using DevExpress.Skins;
using DevExpress.Utils.Frames;

namespace CircuitManager.Painel {
    /// <summary>
    /// As cores do painel, tiradas do tema em uso.
    /// </summary>
    internal static class PainelCores {
        /// <summary>Se o tema em uso é escuro.</summary>
        public static bool Escuro => FrameHelper.IsDarkSkin(UserLookAndFeel.Default);

        /// <summary>
        /// The theme's window colour, which the secondary and faint text colours are blended
        /// toward.
        /// </summary>
        public static Color Fundo => LookAndFeelHelper.GetSystemColor(UserLookAndFeel.Default, SystemColors.Window);

        /// <summary>
        /// The theme's window text colour, the other end of the blends.
        /// </summary>
        private static Color Texto => LookAndFeelHelper.GetSystemColor(UserLookAndFeel.Default, SystemColors.WindowText);

        /// <summary>O texto secundário, misturado entre o texto e o fundo do tema.</summary>
        public static Color TextoSecundario => Misturar(Texto, Fundo, 0.68);

        /// <summary>
        /// A weight below the secondary text's 0.68 sits closer to the background, so this colour
        /// is fainter.
        /// </summary>
        public static Color TextoFraco => Misturar(Texto, Fundo, 0.48);

        /// <summary>
        /// Linear blend per channel: peso 1 gives frente, 0 gives fundo. With peso 0.68, text 0
        /// over background 255 gives round(255 × 0.32) = 82. Alpha is not blended, so the result is
        /// opaque.
        /// </summary>
        private static Color Misturar(Color frente, Color fundo, double peso)
            => Color.FromArgb(
                (int) Math.Round(frente.R * peso + fundo.R * (1 - peso)),
                (int) Math.Round(frente.G * peso + fundo.G * (1 - peso)),
                (int) Math.Round(frente.B * peso + fundo.B * (1 - peso)));

        /// <summary>
        /// A cor da primeira série dos gráficos, mais clara no tema escuro.
        /// </summary>
        public static Color Serie1 => Escuro ? Color.FromArgb(57, 135, 229) : Color.FromArgb(42, 120, 214);

        /// <summary>
        /// A cor da segunda série dos gráficos, mais escura no tema escuro.
        /// </summary>
        public static Color Serie2 => Escuro ? Color.FromArgb(217, 89, 38) : Color.FromArgb(235, 104, 52);

        // ------------------------------------------------------------------- a grade de visitas

        /// <summary>
        /// A cor de fundo e de texto de cada situação de uma visita.
        ///
        /// No tema escuro, o fundo vira um meio-tom sobre o fundo do tema e o texto toma a cor original do fundo.
        /// </summary>
        public static (Color Fundo, Color Texto) Visita(PainelSituacaoVisita situacao) {
            (Color fundo, Color texto) = situacao switch {
                PainelSituacaoVisita.Andamento => (Color.FromArgb(136, 78, 186), Color.White),
                PainelSituacaoVisita.Concluida => (Color.WhiteSmoke, Color.DarkGray),
                PainelSituacaoVisita.SemCongregacao => (Color.FromArgb(255, 192, 192), Color.Maroon),
                PainelSituacaoVisita.Regular => (Color.FromArgb(243, 238, 249), Primaria),
                PainelSituacaoVisita.Pastoreio => (Color.FromArgb(229, 255, 214), Color.DarkGreen),
                PainelSituacaoVisita.Paralela => (Color.FromArgb(255, 225, 225), Color.Black),
                _ => (Color.FromArgb(255, 255, 177), Color.Black), // Planejada
            };

            // Planned visits keep their light colours even in the dark theme.
            if (!Escuro || situacao == PainelSituacaoVisita.Planejada)
                return (fundo, texto);
            // In the dark theme, a completed visit gets a background only 8% away from the theme
            // background, with faint text.
            if (situacao == PainelSituacaoVisita.Concluida)
                return (Misturar(Texto, Fundo, 0.08), TextoFraco);

            // Meio-tom sobre o fundo do tema.
            return (Misturar(fundo, Fundo, 0.22), fundo);
        }

        /// <summary>A cor primária do tema.</summary>
        private static Color Primaria => CommonSkins.GetSkin(UserLookAndFeel.Default).Colors["Primary"];
    }
}
