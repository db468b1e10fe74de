using Obdenix.HUB.BLL.DTO.Request.MqttDataExchange;
using Obdenix.HUB.Data.Common.Enums;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Web.Common.DTO;

namespace Obdenix.HUB.BLL.Abstractions.Services;

/// <summary>
/// Contract for publishing hub variables and lists to an external MQTT broker, including server
/// certificate acceptance on first use.
/// </summary>
public interface IMqttDataExchangeService
{
    /// <summary>
    /// Wird beim Server-Start aufgerufen - startet Connection wenn enabled
    /// </summary>
    Task InitializeAsync();
    
    #region Config Management
    
    /// <summary>
    /// Holt die MQTT DataExchange Config
    /// </summary>
    Task<ResponseResult> GetConfigAsync();
    
    /// <summary>
    /// Speichert die MQTT DataExchange Config (Broker, Port, TLS, Client ID)
    /// </summary>
    Task<ResponseResult> SaveConfigAsync(MqttDataExchangeConfigRequest request);
    
    /// <summary>
    /// Aktiviert/Deaktiviert MQTT DataExchange global
    /// </summary>
    Task<ResponseResult> SetEnabledAsync(bool enabled);
    
    #endregion
    
    #region Connection Management
    
    /// <summary>
    /// Gibt den aktuellen Verbindungsstatus zurück
    /// </summary>
    Task<ResponseResult> GetConnectionStatusAsync();
    
    /// <summary>
    /// Verbindet zum Broker (falls enabled und Cert akzeptiert)
    /// </summary>
    Task<ResponseResult> ConnectAsync();
    
    /// <summary>
    /// Trennt die Verbindung
    /// </summary>
    Task<ResponseResult> DisconnectAsync();
    
    #endregion
    
    #region Server Certificate
    
    /// <summary>
    /// Holt das ausstehende Server-Zertifikat (Fingerprint, Subject, etc.)
    /// </summary>
    Task<ResponseResult> GetPendingServerCertificateAsync();
    
    /// <summary>
    /// Akzeptiert das ausstehende Server-Zertifikat (Trust on First Use)
    /// </summary>
    Task<ResponseResult> AcceptServerCertificateAsync();
    
    /// <summary>
    /// Löscht das akzeptierte Server-Zertifikat
    /// </summary>
    Task<ResponseResult> RemoveServerCertificateAsync();
    
    #endregion
    
    #region Variable OUT Mapping
    
    /// <summary>
    /// Speichert die MQTT OUT Config für eine Variable
    /// </summary>
    Task<ResponseResult> SaveVariableConfigAsync(MqttDataExchangeVariableConfigRequest request);
    
    /// <summary>
    /// Holt die MQTT OUT Config einer Variable
    /// </summary>
    Task<ResponseResult> GetVariableConfigAsync(int mqttVariableId);
    
    /// <summary>
    /// Entfernt die MQTT OUT Config einer Variable
    /// </summary>
    Task<ResponseResult> RemoveVariableConfigAsync(int mqttVariableId);
    
    #endregion
    
    #region List OUT Mapping
    /// <summary>
    /// Speichert die MQTT OUT Config für eine Liste
    /// </summary>
    Task<ResponseResult> SaveListConfigAsync(MqttDataExchangeListConfigRequest request);
    
    /// <summary>
    /// Holt die MQTT OUT Config einer Liste
    /// </summary>
    Task<ResponseResult> GetListConfigAsync(int sharedVariableListId);
    
    /// <summary>
    /// Entfernt die MQTT OUT Config einer Liste
    /// </summary>
    Task<ResponseResult> RemoveListConfigAsync(int sharedVariableListId);
    #endregion
    
    #region Publishing
    
    /// <summary>
    /// Publiziert einen Variable-Wert (samt MQTT-Topic von Variable und Gruppe)
    /// </summary>
    Task PublishVariableValueAsync(MqttVariable variable, string value);
    
    /// <summary>
    /// Publiziert Listenänderungen (samt MQTT-Topic von Liste und Gruppe)
    /// </summary>
    Task PublishListChangesAsync(int sharedVariableListId, string listName, MqttDataExchangeAction action, string? jsonData = null);
    
    /// <summary>
    /// Löscht einen alten retained Variable-Wert (mit Topic-Info in RecentlyClearedVariableTopics)
    /// </summary>
    Task<ResponseResult> ClearVariableRetainedAsync(int mqttVariableId);
    
    /// <summary>
    /// Löscht einen alten retained List-Wert (mit Topic-Info in RecentlyClearedListTopics)
    /// </summary>
    Task<ResponseResult> ClearListRetainedAsync(int sharedVariableListId);
    
    #endregion
    
    /// <summary>
    /// Prüft ob eine Entität aktuell mit dem MQTT-Broker verbunden ist
    /// </summary>
    Task<bool> CheckConnectionAsync(MqttDataExchangeEntityType entityType, int entityId);
}
