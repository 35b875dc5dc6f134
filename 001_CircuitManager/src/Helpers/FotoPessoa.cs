using System;
using System.Drawing;
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.BusinessObjects.Eventos.Congressos;

namespace CircuitManager.Helpers;

/// <summary>A foto de uma pessoa: o arquivo, a imagem e o data URI. Ainda por fazer.</summary>
public static class FotoPessoa
{
    public static string Arquivo(Irmao irmao) => throw new NotImplementedException();

    public static string Arquivo(CongressoPessoa pessoa) => throw new NotImplementedException();

    public static Image Obter(string nome, string arquivo, int tamanho) => throw new NotImplementedException();

    public static string DataUri(Irmao irmao, int tamanho) => throw new NotImplementedException();
}
