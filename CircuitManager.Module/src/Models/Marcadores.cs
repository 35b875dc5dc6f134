namespace CircuitManager.Module.Models
{
    // Marker interfaces: they carry no members; controllers pick the types that implement them.
    public interface IEditorInLoco { }
    public interface INoSort { }
    public interface INoFilter { }
    public interface INoHeader { }
    public interface IHideToolBar { }
    public interface IContato { }
    public interface IEndereco { }
}
