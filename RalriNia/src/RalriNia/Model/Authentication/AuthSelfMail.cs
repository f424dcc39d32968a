/*
 * Runs an e-mail code sign-in against a remote HTTP API. AuthSendCode posts the address to ApiUrl
 * plus "sendmail", and AuthCheckCode posts the address and the entered code to ApiUrl plus
 * "login". Both build a JSON body with Newtonsoft and send it through a new HttpClient under their
 * own timeout. Every outcome, exceptions included, becomes a string, and "" means success. Only a
 * successful login changes shared state: it writes the received token into the AuthManagment
 * singleton and awaits SaveData.
 */
using Shared.Services;
using RalriNia.Controller.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace RalriNia.Model.Authentication;

/// <summary>
/// The e-mail sign-in: a code is sent to the address, and the code entered is exchanged for the
/// account's token. Both calls return "" on success, else the text to show.
/// </summary>
public class AuthSelfMail
{
    // The program's setting SignInMailApiUrl first, else this client's own server.
    private static readonly string ApiUrl = System.Configuration.ConfigurationManager.AppSettings[nameof(SettingsUtility.SignInMailApiUrl)] ?? "https://auth.example/api/auth/";

    // Функция для отправки кода подтверждения
    public async Task<string> AuthSendCode(string _email)
    {
        string email = _email;
        string _token = "YOUR_API_TOKEN";
        string url = ApiUrl + "sendmail";

        using (var client = new HttpClient())
        {
            try
            {                
                string jsonContent = JsonConvert.SerializeObject(new { email = email, token = _token });

                var content = new StringContent(jsonContent, Encoding.UTF8, "application/json");
                var request = new HttpRequestMessage(HttpMethod.Post, url)
                {
                    Content = content
                };

                // The three-second limit covers only SendAsync. When it expires, the send throws
                // TaskCanceledException, and the catch below turns that into the server-error
                // text.
                using (var timeoutCts = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(3)))
                {
                    var response = await client.SendAsync(request, timeoutCts.Token).ConfigureAwait(false);
                    string responseBody = await response.Content.ReadAsStringAsync();
                    // The body is parsed before the status check, so a body that is not valid JSON
                    // throws here and ends in the general catch, even for an error status.
                    var responseObject = JsonConvert.DeserializeObject<dynamic>(responseBody);

                    if (response.IsSuccessStatusCode)
                    {
                        // Success is accepted in three ways: a true success flag, the fixed
                        // confirmation message, or any message containing "verification".
                        if (responseObject.success == true || responseObject.message == "Код подтверждения отправлен в почту" || (responseObject.message != null && responseObject.message.ToString().Contains("verification")))
                        {
                            return "";
                        }
                        return $"Ошибка: {responseObject.message}";
                    }
                    else
                    {
                        // For a non-2xx status, the raw response body is shown as it is.
                        return $"Ошибка: {responseBody}";
                    }
                }
            }
            catch (TaskCanceledException)
            {
                return "Ошибка сервера.";
            }
            catch (Exception ex)
            {
                return $"Ошибка отправки: {ex.Message}";
            }
        }
    }

    // Функция для проверки кода подтверждения
    public async Task<string> AuthCheckCode(string email, string verificationCode)
    {
        string url = ApiUrl + "login";
        string _token = "YOUR_API_TOKEN";

        using (var client = new HttpClient())
        {
            try
            {                
                string jsonContent2 = JsonConvert.SerializeObject(new { email = email, verificationCode = verificationCode, token = _token });
                
                var content2 = new StringContent(jsonContent2, Encoding.UTF8, "application/json");
                var request2 = new HttpRequestMessage(HttpMethod.Post, url)
                {
                    Content = content2
                };

                // The limit is fifteen seconds here, against three for sending the code, and a
                // timeout returns its own fixed text from the catch below.
                using (var timeoutCts = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(15)))
                {
                    var response2 = await client.SendAsync(request2, timeoutCts.Token).ConfigureAwait(false);
                    string responseBody2 = await response2.Content.ReadAsStringAsync();
                    
                    if (response2.IsSuccessStatusCode)
                    {
                        // The body is parsed only after a success status, so an error body is
                        // returned raw and does not need to be JSON.
                        var responseObject2 = JsonConvert.DeserializeObject<dynamic>(responseBody2);

                        // Only this branch stores the token and can return ""; a paidUntilTemp value
                        // gives a notice text instead.
                        if (responseObject2.id != null)
                        {
                            // The object is converted to a JObject so the token can be read with a
                            // null-safe lookup. A missing or empty token returns the format-error
                            // text before anything is stored.
                            JObject jObject = JObject.FromObject(responseObject2);
                            string token = jObject["token"]?.ToString();
                            
                            if (string.IsNullOrEmpty(token))
                                return "Ошибка: Полученные данные не соответствуют ожидаемому формату.";

                            // The token and the account e-mail are written, then saved. Because
                            // SendAsync used ConfigureAwait(false), these lines may run on a
                            // thread-pool thread.
                            AuthManagment.Instance.AuthWebSite.UserToken = token;
                            AuthManagment.Instance.AuthWebSite.SetAuthType(email, "");
                            await AuthManagment.Instance.SaveData();

                        // This is checked after SaveData, so the notice is returned with the token
                        // already stored.
                        if (responseObject2.paidUntilTemp != null)
                            return "Доступ предоставлен, но вам из-за обновления необходимо зайти на сайт и проверить свой статус!";

                        return "";
                        }
                        else if (responseObject2.message != null && responseObject2.message.ToString().Contains("HWID"))
                        {
                            string _email = email;
                            return $"Сбросьте HWID, чтобы вы снова получили доступ к {_email}";
                        }
                        else
                            return $"Ошибка авторизации: {responseObject2.message ?? "Недостаточно средств. Пополните и вы получите доступ."}";                        
                    }
                    else
                    {
                        return $"Ошибка: {responseBody2}";
                    }
                }
            }
            catch (TaskCanceledException)
            {
                return "Ошибка отправки:Ошибка сервера";
            }
            catch (Exception ex)
            {
                // Unlike in AuthSendCode, unexpected failures here are logged before their message
                // is returned.
                LoggerService.LogError(ex, "Ошибка регистрации");
                
                return $"Ошибка регистрации: {ex.Message}";
            }
        }
    }

}
