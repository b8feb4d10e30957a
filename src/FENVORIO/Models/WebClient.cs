/*
 * Sends HTTP POST requests through one shared HttpClient: a file upload as multipart form data,
 * SQL connection details plus query text as URL-encoded fields, and an empty-body request for
 * version text. Each method catches exceptions, writes the message to the console and returns a
 * fallback value instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;

namespace FENVORIO.Models;

public static class WebClient
{

	/// <summary>
	/// All three methods reuse this single static instance.
	/// </summary>
	private static HttpClient _client = new();

	public static async Task<bool> UploadFileAsync(byte[] fileData, string fileName, string userName, string userPass, string uploadInterfacePage)
	{
		try
		{
			using (var formData = new MultipartFormDataContent())
			{
				// Přidání dat souboru do formData
				formData.Add(new StringContent(userName), "username");
				formData.Add(new StringContent(userPass), "userpass");

				var fileContent = new ByteArrayContent(fileData);
				// The part is named "fileToUpload" and carries only the last path segment, so
				// "photos/a.jpg" is sent as "a.jpg".
				formData.Add(fileContent, "fileToUpload", Path.GetFileName(fileName));

				// Odeslání požadavku na server
				var response = await _client.PostAsync(uploadInterfacePage, formData);
				var resultString = await response.Content.ReadAsStringAsync();

				// Kontrola odpovědi ze serveru
				if (response.IsSuccessStatusCode && resultString.IndexOf("Upload OK") > -1)
				{
					await CommonFunc.ShowAlert("UPLOAD OK", "Nový obrázek je uložen na datovém serveru.", "OK");
					return true;
				}
				else
				{
					// Each "<br>" in the body becomes two newlines so the server text reads as
					// paragraphs in a plain alert.
					await CommonFunc.ShowAlert("UPLOAD ERROR", resultString.Replace("<br>", "\n\n"), "OK");
				}
			}
		}
		catch (Exception ex)
		{
			// No alert is shown on this path, and the method returns false.
			Console.WriteLine("Error uploading file: " + ex.Message);
		}
		return false;
	}

	public static async Task<string> SQL_Query(string hostSQL, string userSQL, string passSQL, string dbnameSQL, string querySQL, string sqlInterfacePage)
	{
		// vytvoření datového dotazu na datový server s UTeF
		var content = new FormUrlEncodedContent(new[]
		{
			new KeyValuePair<string, string>("SQL_Host", hostSQL),
			new KeyValuePair<string, string>("SQL_User", userSQL),
			new KeyValuePair<string, string>("SQL_Pass", passSQL),
			new KeyValuePair<string, string>("SQL_DbName", dbnameSQL),
			new KeyValuePair<string, string>("SQL_Query", querySQL)
		});

		// Callers receive this text on any failure, so they must compare against it to tell it
		// from a real reply.
		var returnValue = "ERROR - WebClient";

		try
		{
			HttpResponseMessage response = await _client.PostAsync(sqlInterfacePage, content);

			// A non-success status throws here, which leaves the fallback text as the result.
			response.EnsureSuccessStatusCode();

			string responseBody = await response.Content.ReadAsStringAsync();
			returnValue = responseBody.ToString();
		}
		catch (HttpRequestException e)
		{
			Console.WriteLine("\nHttpRequestException Caught!");
			Console.WriteLine("Message :{0} ", e.Message);
		}
		catch (Exception e)
		{
			Console.WriteLine("\nException Caught!");
			Console.WriteLine("Message :{0} ", e.Message);
		}
		return returnValue;
	}

	public static async Task<string> CheckVersion()
	{

		// Stays empty after any failure, once the user has seen an alert.
		var retValue = string.Empty;
		try
		{
			// Call asynchronous network methods in a try/catch block to handle exceptions.
			HttpResponseMessage response = await _client.PostAsync(Properties.Resources.App_NewVersionTestUrl, null);
			response.EnsureSuccessStatusCode();

			retValue = await response.Content.ReadAsStringAsync();
		}
		catch (HttpRequestException e)
		{
			Console.WriteLine("\nHttpRequestException Caught!");
			Console.WriteLine("Message :{0} ", e.Message);
			await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert("WebClient HttpRequest Error", e.Message, "OK");
		}
		catch (Exception e)
		{
			Console.WriteLine("\nException Caught!");
			Console.WriteLine("Message :{0} ", e.Message);
			await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert("WebClient Error", e.Message, "OK");

		}

		return retValue;
	}

}
