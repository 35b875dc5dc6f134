using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using CircuitManager.Helpers;
using DevExpress.XtraEditors;

namespace CircuitManager.Forms;

/// <summary>
/// Mostra a versão disponível, as notas das versões mais novas que a instalada e onde baixar o instalador. OK
/// (Atualizar) deixa o <see cref="UpdateChecker"/> seguir com a atualização.
/// </summary>
public class UpdaterForm : XtraForm
{
    public UpdaterForm(UpdateRelease asset, List<UpdateRelease> releases)
    {
        Version instalada = typeof(UpdaterForm).Assembly.GetName().Version;
        // Every release newer than the installed one, the newest first, so the notes of skipped versions show too.
        List<UpdateRelease> novas = (releases ?? [asset])
            .Where(r => Version.TryParse(r.TagName, out Version v) && v > instalada)
            .OrderByDescending(r => new Version(r.TagName))
            .ToList();
        string endereco = asset.Assets?.FirstOrDefault(a => a.BrowserDownloadUrl?.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) == true)?.BrowserDownloadUrl
            ?? asset.HtmlUrl;
        bool windows = Environment.OSVersion.Platform == PlatformID.Win32NT;

        Text = "Atualização disponível";
        StartPosition = FormStartPosition.CenterScreen;
        Size = new Size(620, 480);
        MinimizeBox = false;

        LabelControl titulo = new()
        {
            Dock = DockStyle.Top,
            AutoSizeMode = LabelAutoSizeMode.Vertical,
            Padding = new Padding(8),
            Appearance = { Font = new Font(Font.FontFamily, 11f, FontStyle.Bold) },
            Text = $"O Circuit Manager {asset.TagName} está disponível (você usa a versão {instalada.ToString(3)})."
        };
        MemoEdit notas = new()
        {
            Dock = DockStyle.Fill,
            Text = string.Join("\r\n\r\n", novas.Select(r => $"{r.TagName}{(string.IsNullOrWhiteSpace(r.Name) || r.Name == r.TagName ? "" : " — " + r.Name)}\r\n{r.Body}"))
        };
        notas.Properties.ReadOnly = true;
        LinkLabel link = new() { Dock = DockStyle.Fill, Text = endereco ?? "" };
        link.LinkClicked += (_, _) => { if (endereco != null) Process.Start(endereco); };
        Panel caixaLink = new() { Dock = DockStyle.Top, Height = 24, Padding = new Padding(8, 4, 8, 0) };
        caixaLink.Controls.Add(link);
        LabelControl onde = new()
        {
            Dock = DockStyle.Top,
            AutoSizeMode = LabelAutoSizeMode.Vertical,
            Padding = new Padding(8, 4, 8, 0),
            Text = windows ? "O instalador será baixado deste endereço:" : "Baixe o instalador (para Windows) neste endereço:"
        };

        SimpleButton atualizar = new() { Text = windows ? "Atualizar" : "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Right, Width = 110 };
        SimpleButton depois = new() { Text = "Depois", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right, Width = 110 };
        PanelControl barra = new() { Dock = DockStyle.Bottom, Height = 36, BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder };
        barra.Controls.Add(atualizar);
        barra.Controls.Add(depois);

        Controls.Add(notas);
        Controls.Add(caixaLink);
        Controls.Add(onde);
        Controls.Add(titulo);
        Controls.Add(barra);
        AcceptButton = atualizar;
        CancelButton = depois;
    }
}
