namespace CircuitManager.Forms;

/// <summary>O formulário que hospeda o HubService: o serviço fecha e retitula o formulário por aqui.</summary>
public interface IHubForm
{
    DialogResult DialogResult { get; set; }
    string Text { get; set; }
}
