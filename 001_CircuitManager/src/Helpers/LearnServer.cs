using System;
using System.Threading.Tasks;

namespace CircuitManager.Helpers;

/// <summary>Servidor HTTP local do conteúdo dos tutoriais. Ainda por fazer.</summary>
public class LearnServer
{
    public LearnServer(string prefix) => throw new NotImplementedException();

    public Task Stop() => throw new NotImplementedException();
}
