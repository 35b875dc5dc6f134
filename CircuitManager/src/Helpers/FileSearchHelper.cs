namespace CircuitManager.Helpers;

public static class FileSearchHelper
{
    /// <summary>
    /// Os arquivos da pasta cujo nome termina no número da parte (o último trecho depois de "_",
    /// com ou sem zeros à esquerda), como os esboços "…_07.pdf" de um discurso da série.
    /// </summary>
    public static string[] GetFilesWithPattern(string directory, int number)
    {
        if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory))
            return [];
        return Directory.GetFiles(directory)
            .Where(f => Path.GetFileNameWithoutExtension(f).Split('_').LastOrDefault() is string fim
                && int.TryParse(fim, out int n) && n == number)
            .OrderBy(f => f)
            .ToArray();
    }
}
