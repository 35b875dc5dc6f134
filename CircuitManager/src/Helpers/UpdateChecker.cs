/*
 * Checks a releases endpoint for a newer build of the application, and when there is one,
 * downloads it and hands over to it. A release counts as newer only when its tag parses to a
 * Version above the fixed version 26.2.10. CheckUpdate drives the flow. It waits first, then
 * IsUpdateAvailable fills Releases and picks a release. A dialog repeats until the user accepts,
 * then the .exe asset goes to the temp folder, is started, and the application exits.
 * GetLatestReleaseInfo fetches the list again and reads the raw JSON on its own path. Errors are
 * caught and become null, false or Indisponivel instead of being thrown.
 */
using System.Configuration;
using System.Diagnostics;
using System.Text.Json;
using CircuitManager.Forms;
using DevExpress.ExpressApp;
using DevExpress.XtraEditors;

namespace CircuitManager.Helpers;

public class UpdateChecker
{
	private const string owner = "AldaLio";
	private const string repository = "Circuit-Manager-View";
	private ProgressForm _progressForm;
	public List<UpdateRelease> Releases { get; set; }

	/// <summary>The releases list: the appSetting "ReleasesUrl", or the repository's releases on GitHub.</summary>
	public string ReleasesUrl { get; set; } = ConfigurationManager.AppSettings["ReleasesUrl"] is { Length: > 0 } url
		? url : $"https://api.github.com/repos/{owner}/{repository}/releases";

	public event Action<MessageOptions> ShowMessage;

	public void StartMessage(string message, InformationType type, int displayInterval, InformationPosition position)
	{
		var options = new MessageOptions
		{
			Message = message,
			Type = type,
			Duration = displayInterval,
			Web = { Position = position }
		};
		// With no subscriber, the message is dropped without notice.
		ShowMessage?.Invoke(options);
	}

	public async Task<(UpdateStatus status, UpdateRelease asset)> IsUpdateAvailable()
	{
		try
		{
			using (var httpClient = new HttpClient())
			{
				// The GitHub API expects a User-Agent header, so the repository name is sent as
				// one.
				httpClient.DefaultRequestHeaders.UserAgent.ParseAdd(repository);
				var apiUrl = ReleasesUrl;
				var response = await httpClient.GetAsync(apiUrl);

				if (response.IsSuccessStatusCode)
				{
					var jsonResponse = await response.Content.ReadAsStringAsync();
					// Sorting newest-first makes the loop below return the highest newer release.
					// A tag that doesn't parse as a Version, such as one with a "v" prefix,
					// throws, and the catch reports Indisponivel.
					Releases = System.Text.Json.JsonSerializer.Deserialize<List<UpdateRelease>>(jsonResponse).OrderByDescending(o => new Version(o.TagName)).ToList();

					foreach (var release in Releases)
					{
						var lastestversionstring = new Version("26.2.10");

						var releaseversionstring = new Version(release.TagName);

						// Version compares field by field as numbers. Tags 26.3.0 and 26.2.9 sort
						// as 26.3.0 first, and 3 > 2 makes it newer. With only 26.2.9, 9 < 10, so
						// nothing is returned and the method reports Atualizado.
						if (releaseversionstring.CompareTo(lastestversionstring) > 0) return (UpdateStatus.Disponivel, release);
					}
				}

			}
		}
		catch (Exception)
		{
			return (UpdateStatus.Indisponivel, null);
		}

		// Also reached when the server answers with a non-success status.
		return (UpdateStatus.Atualizado, null);
	}

	public async Task<(string downloadLink, string releaseNote)> GetLatestReleaseInfo()
	{
		try
		{
			using (var httpClient = new HttpClient())
			{
				httpClient.DefaultRequestHeaders.UserAgent.ParseAdd(repository);
				var apiUrl = ReleasesUrl;
				var response = await httpClient.GetAsync(apiUrl);

				if (response.IsSuccessStatusCode)
				{
					var jsonResponse = await response.Content.ReadAsStringAsync();
					var releases = JsonDocument.Parse(jsonResponse).RootElement;

					string highestVersionDownloadLink = null;
					string highestVersionReleaseNote = null;

					// This loop keeps the API's order and checks only each release's first asset.
					// A later qualifying release overwrites an earlier one, so the last match in
					// the array wins.
					foreach (var release in releases.EnumerateArray())
					{
						var tagName = release.GetProperty("tag_name").GetString();
						var assets = release.GetProperty("assets").EnumerateArray();

						if (assets.MoveNext())
						{
							var firstAsset = assets.Current;
							var assetName = firstAsset.GetProperty("name").GetString();
							var downloadUrl = firstAsset.GetProperty("browser_download_url").GetString();

							if (assetName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
							{
								var lastestversionstring = new Version("26.2.10");

								var releaseversionstring = new Version(tagName);

								if (releaseversionstring.CompareTo(lastestversionstring) > 0)
								{
									highestVersionDownloadLink = downloadUrl;
									highestVersionReleaseNote = release.GetProperty("body").GetString();
								}
							}
						}
					}

					return (highestVersionDownloadLink, highestVersionReleaseNote);
				}
			}
		}
		catch (Exception)
		{
		}

		return (null, null);
	}

	public async Task<bool> DownloadLatestRelease(UpdateRelease release, String destinationPath)
	{
		try
		{
			// Takes the first asset whose URL ends in ".exe". When there is no such asset,
			// dereferencing the null match throws, and the method returns false.
			var downloadLink = release.Assets.FirstOrDefault(f => f.BrowserDownloadUrl.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)).BrowserDownloadUrl;
			if (!string.IsNullOrEmpty(downloadLink))
			{
				using (var httpClient = new HttpClient())
				{
					var response = await httpClient.GetAsync(downloadLink);

					if (response.IsSuccessStatusCode)
					{
						// File.Create replaces any existing file at destinationPath.
						using (var fileStream = File.Create(destinationPath))
						{
							await response.Content.CopyToAsync(fileStream);
						}

						return true;
					}
				}
			}
		}
		catch (Exception)
		{
		}

		return false;
	}

	public async Task<string> GetLatestReleaseNote()
	{
		try
		{
			var download = await GetLatestReleaseInfo();
			// This is null when no release qualified. The empty string below is returned only when
			// the call throws.
			return download.releaseNote;
		}
		catch
		{

		}

		return "";
	}

	public async Task<UpdateStatus> CheckUpdate(bool silent = false, int seconds = 0)
	{
		// The delay is in seconds, and 0 skips it.
		await Task.Delay(seconds * 1000);
		UpdateStatus status = UpdateStatus.Indisponivel;
		try
		{
			var (updateStatus, asset) = await IsUpdateAvailable();
			status = updateStatus;
			switch (updateStatus)
			{
				case UpdateStatus.Disponivel:
					// The dialog can't be dismissed for good. Each non-OK result shows a warning
					// and opens it again.
					while (new UpdaterForm(asset, Releases).ShowDialog() != DialogResult.OK)
					{
						StartMessage("Atualize para continuar.", InformationType.Warning, 10000, InformationPosition.BottomRight);
					}
					// A fixed temp file name, so each update overwrites the previous download.
					var update = Path.Combine(Path.GetTempPath(), "Update Circuit Manager.exe");
					_progressForm = new ProgressForm(asset.Name);

					var result = await DownloadLatestRelease(asset, update);
					_progressForm.Close();

					if (result)
					{
						// The downloaded executable is started before this application exits.
						Process.Start(update);
						System.Windows.Forms.Application.Exit();
						_progressForm.Close();
					}
					else if (!silent)
					{
						StartMessage("Falha ao baixar a atualização.", InformationType.Error, 10000, InformationPosition.BottomRight);
					}

					break;
                case UpdateStatus.Indisponivel:
                    if (!silent)
					{
						StartMessage("Não foi possível consultar\r\nA consulta de versões não está disponível no momento.", InformationType.Warning, 5000, InformationPosition.BottomRight);
					}
					break;

				default:
					if (!silent)
					{
                        XtraMessageBox.Show("O Circuit Manager está atualizado", "Você está utilizando a versão mais recente.", MessageBoxButtons.OK, MessageBoxIcon.Information);

                    }

					break;
			}
		}
		catch (Exception)
		{
			// Closes the progress form if the exception came after it was created.
			if (_progressForm != null && !_progressForm.IsDisposed)
			{
				_progressForm.Close();
			}
		}
		return status;
	}

	private string FormatBytes(long bytes)
	{
		string[] Suffix = { "B", "KB", "MB", "GB" };
		int i = 0;
		decimal dblBytes = bytes;

		// Keeps dividing while the rounded quotient is at least 1. For 1536 bytes: 1536/1024 = 1.5
		// rounds to 2, giving 1.5 and KB. Then 1.5/1024 rounds to 0, so the result is "1.5 KB".
		// For 600 bytes the quotient 0.59 rounds to 1, giving "0.6 KB".
		while (Math.Round(dblBytes / 1024) >= 1)
		{
			dblBytes /= 1024;
			i++;
		}

		return string.Format("{0:n1} {1}", dblBytes, Suffix[i]);
	}
}
