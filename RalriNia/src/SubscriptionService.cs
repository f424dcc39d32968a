using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Media;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shared.Extensions;
using Shared.Services;
using Shared.Utilities;
using RalriNia.Model.Authentication;
using RalriNia.Controller.Utilities;

/// <summary>
/// Сервис для работы с API тарифов и подписки
/// </summary>
public partial class SubscriptionService
{
    #region Поля и свойства

    private readonly AuthWebSite auth_site;

    private readonly object _lockWinRegistry = new object();

    private Task<string> _refreshTask;

    /// <summary>
    /// Событие изменения состояния загрузки подписки
    /// </summary>
    public event EventHandler<bool> StatusChanged;

    [JsonIgnore]
    public Task RefreshTask => _refreshTask;

    [JsonIgnore]
    public bool IsActive { get; private set; } = false;

    [JsonProperty]
    public string SubscriptionStatus { get; set; } = "";

    [JsonProperty]
    public string SubscriptionPlan { get; set; } = "";

    [JsonProperty]
    public string SubscriptionLevel { get; set; } = "";

    [JsonProperty]
    public string SubscriptionExpiry { get; set; } = "";

    #endregion Поля и свойства

    #region Конструктор

    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="authManagment">Поставщик аутентификации</param>
    public SubscriptionService(AuthWebSite authManagment)
    {
        auth_site = authManagment;
    }

    #endregion Конструктор

    #region Публичные методы

    /// <summary>
    /// Возвращает дату окончания подписки
    /// </summary>
    public DateTime GetExpiryDate() => ParseDate(SubscriptionExpiry);

    /// <summary>
    /// Действует ли подписка: последний ответ сервера "active" и срок не истёк
    /// </summary>
    public bool IsSubscriptionService() => SubscriptionStatus == "active" && IsSubscriptionValid();

    /// <summary>
    /// A subscription paid through the billing server renews itself until DeleteSubscription
    /// cancels it, so this is true exactly while it is active.
    /// </summary>
    public bool IsSubscriptionAutoContinuing() => IsSubscriptionService();

    /// <summary>
    /// Part of the address the payment form returns to once paid (the vendor site's host); the
    /// purchase window closes there. Whether it was paid is then asked of the billing server.
    /// </summary>
    public string GetPaymentReturnUrl() => new Uri(SettingsUtility.PurchaseUrl).Host;

    /// <summary>
    /// Обновляет данные после оплаты: пустая строка, только если подписка теперь действует
    /// </summary>
    public async Task<string> Activate_ProductFromSite()
    {
        string error = await RefreshSubscription();
        if (string.IsNullOrEmpty(error) && !IsSubscriptionService())
            return LocService.GetString("WinAuthSubscriptionNotActive");
        return error;
    }

    /// <summary>
    /// Возвращает подпись по умолчанию
    /// </summary>
    public string GetDefaultLabel() => "";

    /// <summary>
    /// Возвращает строку с оставшимся временем подписки
    /// </summary>
    /// <returns>Строка с информацией о дополнительном времени</returns>
    public string GetRemainingTimeText()
    {
        try
        {
            // A MaxValue expiry gives an empty label. ParseDate can only return MaxValue if the
            // stored text parses to that exact moment.
            if (GetExpiryDate() == DateTime.MaxValue) return "";
            var delta = GetExpiryDate() - DateTime.UtcNow;

            // Less than ten seconds left, or a negative delta for an expired or unparsed date
            // (MinValue minus now), falls through to the empty string. For an unparsed date the
            // delta comes out as a large negative span and the subtraction does not throw.
            if (delta.TotalSeconds > 10)
                if (delta.Days >= 1)
                    return string.Format($"{LocService.GetString("Subscription_time_stock")}: {delta.Days + 1} {LocService.GetString("Subscription_horse_day")}");
                else
                    return $"{LocService.GetString("Subscription_time_stock")}: {delta.Hours}{LocService.GetString("Subscription_hour_abr")} {delta.Minutes}{LocService.GetString("Subscription_minute_abr")} ";
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, "Ошибка расчета оставшегося времени подписки");
            return "";
        }

        return "";
    }

    /// <summary>
    /// Очистка всех данных подписки локально (без обращения к серверу)
    /// </summary>
    /// <returns>True если очистка выполнена успешно</returns>
    public bool ClearSubscriptionInfo()
    {
        // Очищаем локальные данные подписки
        SubscriptionStatus = "";
        SubscriptionPlan = "";
        SubscriptionLevel = "";
        SubscriptionExpiry = "";

        // Always returns true. Apart from that it matches ResetSubscriptionInfo; neither touches
        // IsActive or the lock used by FetchSubscription.
        return true;
    }

    /// <summary>
    /// Сброс всех данных подписки локально
    /// </summary>
    public void ResetSubscriptionInfo()
    {
        SubscriptionStatus = "";
        SubscriptionPlan = "";
        SubscriptionLevel = "";
        SubscriptionExpiry = "";
    }

    /// <summary>
    /// Метод DeleteSubscription для отправки запроса на удаление подписки
    /// </summary>
    /// <returns>Пустая строка при успехе, иначе тело ответа сервера</returns>
    public async Task<string> DeleteSubscription()
    {
        string data_result = "";

        try
        {
            // Проверяем, что пользователь аутентифицирован
            if (!auth_site.HasAuthentication())
            {
                return "";
            }

            // Определяем URL endpoint-а DELETE для удаления подписки
            string url = $"{SettingsUtility.SubscriptionApiUrl}subscriptions/me";

            // Определяем тело запроса DELETE для удаления подписки
            var body_param = new DeleteSubscriptionRequestBody()
            {
                trademark = AuthManagment.Instance.Trademark,
                platform = AuthManagment.Instance.Platform
            };

            // Сериализуем тело запроса в JSON
            string jsonBody = body_param.Serialize();

            // Создаем HTTP-клиент
            using HttpClient client = new HttpClient
            {
                Timeout = TimeSpan.FromSeconds(40)
            };

            // Создаем запрос
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Delete, url)
            {
                Content = new StringContent(jsonBody, Encoding.UTF8, "application/json")
            };

            // Добавляем заголовки
            request.Headers.Add("User-Agent", SettingsUtility.GetUserAgent());
            request.Headers.Add("Authorization", $"Bearer {auth_site.UserToken}");

            // Выполняем запрос
            HttpResponseMessage response = await client.SendAsync(request);

            // Проверяем успешность запроса
            if (response.IsSuccessStatusCode)
            {
                string content = await response.Content.ReadAsStringAsync();
                data_result = content;
                LoggerService.LogInfo($"Результат запроса DELETE на удаление подписки: {data_result}");
                // On success the server body is only logged and the method returns "". A
                // non-success status returns the body instead, so the caller reads an empty result
                // as success. Not being logged in and exceptions also return "", so they look the
                // same as success.
                return "";
            }
            else
            {
                data_result = await response.Content.ReadAsStringAsync();
            }
        }
        catch (Exception e)
        {
            // Исправление TLS/HTTPS ошибок для новых систем
            SPMUpgrader.UpgradeServicePointManager(this);

            // data_result is still empty here unless the exception came after a body was read.
            LoggerService.LogError(e, $"Результат загрузки данных подписки: {data_result}");
            return "";
        }

        return data_result;
    }

    /// <summary>
    /// Обновляет данные подписки с сервера
    /// </summary>
    /// <returns>Пустая строка при успехе, иначе сообщение об ошибке</returns>
    public async Task<string> RefreshSubscription()
    {
        // The task is kept in _refreshTask before it is awaited so that RefreshTask lets other
        // callers await the same fetch. Each call replaces it with a new fetch, and nothing
        // prevents two from running at once.
        _refreshTask = FetchSubscription();
        return await _refreshTask;
    }

    /// <summary>
    /// Асинхронно получает тарифы от API
    /// </summary>
    /// <param name="additionalParams">Дополнительные параметры для запроса</param>
    /// <returns>Кортеж: список тарифов и сообщение об ошибке (null при успехе)</returns>
    public async Task<(List<JTariff> products, string message)> LoadTariffs(Dictionary<string, string> additionalParams = null)
    {
        try
        {
            string url = $"{SettingsUtility.SubscriptionApiUrl}subscriptions/tariffs/get";

            var postParameters = new Dictionary<string, string>
            {
                { "platform", AuthManagment.Instance.Platform },
                { "trademark", AuthManagment.Instance.Trademark }
            };

            // Добавляем дополнительные параметры если есть
            if (additionalParams != null && additionalParams.Count > 0)
            {
                foreach (var param in additionalParams)
                {
                    // Indexer assignment lets caller values override the default platform and
                    // trademark keys instead of throwing on a duplicate key.
                    postParameters[param.Key] = param.Value;
                }
            }

            using HttpClient client = new HttpClient
            {
                Timeout = TimeSpan.FromSeconds(20)
            };

            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = new FormUrlEncodedContent(postParameters)
            };

            request.Headers.Add("User-Agent", SettingsUtility.GetUserAgent());
            // Tariffs are requested with TariffToken, while subscription calls use UserToken.
            request.Headers.Add("Authorization", $"Bearer {auth_site.TariffToken}");

            HttpResponseMessage response = await client.SendAsync(request);

            if (!response.IsSuccessStatusCode)
            {
                string errorContent = await response.Content.ReadAsStringAsync();
                LoggerService.LogError($"Ошибка HTTP {response.StatusCode} при запросе тарифов: {errorContent}");
                // An HTTP failure returns a null list, but a malformed body returns an empty list.
                // Callers must handle both, and the message is non-null in each case.
                return (null, $"Сетевой запрос вернул код {response.StatusCode}");
            }

            string responseJson = await response.Content.ReadAsStringAsync();

            if (!responseJson.TryDeserialize<JProductGroup>(out var jProducts))
            {
                LoggerService.LogError($"Не удалось десериализовать JSON в объект тарифов: {responseJson}");
                return (new List<JTariff>(), $"Ответ API содержит не корректный формат данных");
            }

            var products = jProducts.products ?? new List<JTariff>();
            // An empty product list is returned together with the server's message, without
            // colours being set. A non-empty list always returns a null message.
            if (products.Count == 0)
                return (products, jProducts.message);

            SetPeriodicInfo(products);
            return (products, null);
        }
        catch (Exception ex)
        {
            SPMUpgrader.UpgradeServicePointManager(this);
            LoggerService.LogError(ex, "Исключение при получении тарифов из API");
            return (null, ex.Message);
        }
    }

    /// <summary>
    /// Создает платеж в платежной системе YouKassa через API подписок
    /// </summary>
    /// <param name="paymentParams">Параметры платежа</param>
    /// <returns>Результат создания платежа YouKassa</returns>
    public async Task<(YouKassaStartPay, string status)> StartPayment(Dictionary<string, string> paymentParams)
    {
        try
        {
            string url = $"{SettingsUtility.SubscriptionApiUrl}subscriptions/start";

            // Создаем базовые параметры запроса
            var requestParams = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("locale", AuthManagment.Instance.Locale)
            };

            // Добавляем переданные параметры
            if (paymentParams != null && paymentParams.Count > 0)
            {
                // A List rather than a Dictionary is used, so a caller's "locale" does not replace
                // the default one. Both pairs are sent in the form.
                requestParams.AddRange(paymentParams.Select(param => new KeyValuePair<string, string>(param.Key, param.Value)));
            }

            // Создаем HTTP-контент запроса
            FormUrlEncodedContent content = new FormUrlEncodedContent(requestParams);

            // Создаем HTTP-клиент
            using HttpClient client = new HttpClient
            {
                Timeout = TimeSpan.FromSeconds(10) // Таймаут на запрос
            };

            // Создаем сообщение запроса
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = content
            };

            // Добавляем заголовки
            request.Headers.Add("User-Agent", SettingsUtility.GetUserAgent());
            request.Headers.Add("Authorization", $"Bearer {auth_site.UserToken}");

            // Выполняем запрос
            HttpResponseMessage response = await client.SendAsync(request);

            // Проверяем успешность запроса
            if (!response.IsSuccessStatusCode)
            {
                // В случае ошибки получаем тело ответа и логируем
                string errorContent = await response.Content.ReadAsStringAsync();

                // Логируем ошибку
                LoggerService.LogError(string.Format("Ошибка HTTP {0} при создании платежа YouKassa: {1}",
                    response.StatusCode, errorContent));

                // Failures return a new empty YouKassaStartPay, not null, with a non-empty status.
                // On success the status is "" and the result is whatever JsonConvert produced,
                // which is null if the body is the JSON literal null.
                return (new YouKassaStartPay(), string.Format("Сервер платежей вернул код {0}",
                    response.StatusCode));
            }

            // В случае успеха парсим ответ
            string responseContent = await response.Content.ReadAsStringAsync();

            // Парсим JSON ответ
            YouKassaStartPay result = JsonConvert.DeserializeObject<YouKassaStartPay>(responseContent);

            // Возвращаем успешный результат
            return new (result, "");
        }
        catch (Exception ex)
        {
            // Исправление TLS/HTTPS ошибок для новых систем
            SPMUpgrader.UpgradeServicePointManager(this);

            // Логируем ошибку
            LoggerService.LogError(ex, "Исключение при создании платежа YouKassa");

            // Возвращаем результат ошибки
            return new (new YouKassaStartPay(), ex.Message);
        }
    }

    #endregion Публичные методы

    #region Приватные методы

    /// <summary>
    /// Проверяет, действует ли подписка
    /// </summary>
    private bool IsSubscriptionValid()
    {
        try
        {
            // Если данных нет - считаем истекшей
            if (GetExpiryDate() == DateTime.MinValue) return false;

            // Проверяем, не истек ли срок действия
            return GetExpiryDate() >= DateTime.UtcNow;
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, "Ошибка диагностики времени подписки");
            return false;
        }
    }

    /// <summary>
    /// Запрос текущих данных подписки с сервера
    /// </summary>
    /// <returns>Пустая строка при успехе, иначе сообщение об ошибке</returns>
    private async Task<string> FetchSubscription()
    {
        try
        {
            // StatusChanged(true) is raised before any early return. The finally block always
            // raises StatusChanged(false), so listeners get one matching start and end for every
            // call, including one with no token.
            StatusChanged?.Invoke(this, true);
            // IsActive stays false on every path except the one that finishes storing fields from
            // the server. That includes a missing token, which returns "" as if it had succeeded.
            IsActive = false;

            if (string.IsNullOrWhiteSpace(auth_site.UserToken))
            {
                return "";
            }

            // Определяем URL endpoint-а для проверки подписки
            string url = $"{SettingsUtility.SubscriptionApiUrl}subscriptions/trials/start";

            // Определяем параметры запроса для проверки подписки
            FormUrlEncodedContent content = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("trademark", AuthManagment.Instance.Trademark),
                new KeyValuePair<string, string>("platform", AuthManagment.Instance.Platform)
            });

            // Создаем HTTP-клиент
            using HttpClient client = new HttpClient
            {
                Timeout = TimeSpan.FromSeconds(10)
            };

            // Создаем запрос
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = content
            };

            // Добавляем заголовки
            request.Headers.Add("User-Agent", SettingsUtility.GetUserAgent());
            request.Headers.Add("Authorization", $"Bearer {auth_site.UserToken}");

            // Выполняем запрос
            HttpResponseMessage response = await client.SendAsync(request);

            // Проверяем успешность запроса
            if (!response.IsSuccessStatusCode)
            {
                return LocService.GetString("Subscription_server_check_http_error");
            }

            // Читаем тело ответа
            string responseJson = await response.Content.ReadAsStringAsync();
            JObject json = responseJson.JsonParse();

            // Only the four field writes are done under the lock, so a reader holding the same
            // lock sees either all old values or all new ones. IsActive and the license and
            // promo-code clearing run outside it.
            lock (_lockWinRegistry)
            {
                // A response that is not a JSON object, or lacks a key, stores an empty string
                // rather than keeping the old value. The fetched data therefore always replaces
                // the previous subscription fully.
                SubscriptionStatus = json?["status"]?.ToString() ?? "";
                SubscriptionPlan = json?["plan"]?.ToString() ?? "";
                SubscriptionLevel = json?["level"]?.ToString() ?? "";
                SubscriptionExpiry = json?["expires_at"]?.ToString() ?? "";
            }

            IsActive = true;

            // Once the server has given a subscription, the locally held license key and promo
            // code are cleared and saved. This only happens after the response was parsed, never
            // on HTTP errors or exceptions.
            AuthManagment.Instance.KeyLicense.ClearInfo();
            AuthManagment.Instance.PromoCode.ClearInfo();
            await AuthManagment.Instance.SaveData();

            return "";
        }
        catch (Exception ex)
        {
            // Исправление TLS/HTTPS ошибок для новых систем
            SPMUpgrader.UpgradeServicePointManager(this);

            LoggerService.LogError(ex, "Исключение при проверке подписки на сервере");
            return "Ошибка проверки подписки";
        }
        finally
        {
            StatusChanged?.Invoke(this, false);
        }
    }

    /// <summary>
    /// Разбирает дату подписки из строки
    /// </summary>
    private DateTime ParseDate(string value)
    {
        try
        {
            DateTime date = DateTime.MinValue;
            // TryParseExact leaves date at DateTime.MinValue when the text does not match
            // "yyyy-MM-dd HH:mm:ss" exactly, including an empty SubscriptionExpiry. The input is
            // read as UTC and kept as UTC, so "2030-01-05 12:00:00" yields 12:00 UTC, comparable
            // with DateTime.UtcNow.
            DateTime.TryParseExact(value, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out date);
            return date;
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, "Ошибка разбора даты подписки");
            return DateTime.MinValue;
        }
    }

    /// <summary>
    /// Добавляет визуальную информацию для периодов подписки
    /// </summary>
    /// <param name="products">Список тарифов</param>
    private void SetPeriodicInfo(List<JTariff> products)
    {
        try
        {
            foreach (var product in products)
            {
                // Only "1M" and "1Y" get their own icon and gradient. Every other period_id,
                // including null, gets the default calendar icon with the red gradient.
                switch (product.period_id)
                {
                    case "1M":
                        product.Icon = "fa-calendar-days";
                        product.GradientStartColor = (Color)ColorConverter.ConvertFromString("#2A7FFF");
                        product.GradientEndColor = (Color)ColorConverter.ConvertFromString("#1273FF");
                        break;

                    case "1Y":
                        product.Icon = "fa-award";
                        product.GradientStartColor = (Color)ColorConverter.ConvertFromString("#00C18F");
                        product.GradientEndColor = (Color)ColorConverter.ConvertFromString("#A1F1AD");
                        break;

                    default:
                        product.Icon = "fa-calendar-days";
                        product.GradientStartColor = (Color)ColorConverter.ConvertFromString("#E80024");
                        product.GradientEndColor = (Color)ColorConverter.ConvertFromString("#FF3333");
                        break;
                }
            }
        }
        catch (Exception)
        { }
    }

    #endregion Приватные методы
}
