using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Unity.Netcode;
using Unity.Netcode.Components;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.SceneManagement;

[Serializable]
public class HostConfig {
    public int targetScore;
    public int time;
    public bool multiplayer;
}

public partial class GameState : NetworkBehaviour {
    private const float MAX_CLIENT_DISCONNECT_TIME = 3f;
    private const float COUNTDOWN_TIME = 3f;
    private const bool COUNTDOWN_EACH_ROUND = true;

    [SerializeField] private string startSceneName;
    [SerializeField] private string setupSceneName;
    [SerializeField] private string gameSceneName;
    [SerializeField] private string winSceneName;

    [SerializeField] private float exchangeEndDelay;
    
    // Generic color for no opponent
    [SerializeField] private Color defaultColor;

    [SerializeField] private ushort port;

    [field: SerializeField] public bool Passthrough { get; private set; }
    
    /// <summary>
    /// The value -1 means no exchange is pending.
    /// </summary>
    private float exchangeEnd = -1f;

    private bool roundRunning;
    private bool multiplayerGame;
    private bool waitingForOpponent;
    /// <summary>
    /// Once set true, it is never reset to false anywhere in this class.
    /// </summary>
    private bool opponentReady;  // Should never go back to false
    private int pointsToWin = 1;

    private bool exchangeHomeScored;
    private bool exchangeVisitorScored;

    public HostConfig MyHostConfig = new() {
        targetScore = 5,
        time = 180,
        multiplayer = true
    };
    
    // Every variable should be False by default
    // changed to false from null because the NetworkVariable class doesn't allow null as the value of
    // anything it holds.
    private NetworkVariable<Color> homeColor = new(new Color(0.0f, 0.0f, 0.0f));
    private NetworkVariable<Color> visitorColor = new(new Color(0.0f, 0.0f, 0.0f));
    private NetworkVariable<int> homeScore = new();
    private NetworkVariable<int> visitorScore = new();
    private NetworkVariable<int> timeLeft = new();
    
    // There are two "endTime" values: On the client, endTime is absolute in "Time.time", but on the server,
    // endTime is a relative offset from when the server update function ticks the value of "timeLeft" downwards.
    // It doesn't matter too much that each such "tick" might be delayed when the function gets called.
    private float endTime;
    
    // Not in NetworkVariable to prevent collab issues
    private bool won;
    
    // Assuming four players, each player will report a different color
    private Color myColor;
    
    // Automatically summoned during single-player games, so that a player has exactly one opponent.
    private GameObject aiPlayer;

    // Events
    private Action<int> homeScoreChanged;
    private Action<int> visitorScoreChanged;
    private Action<int> timeChanged;

    private bool _countdownFrozen;
    private float _countdownFrozenTimeLeft;
    
    private bool countdownFrozen {
        get => _countdownFrozen;
        set {
            // Setting the same value again must do nothing, or a second freeze would overwrite the
            // saved remaining time.
            if (value == _countdownFrozen) return;

            if (value) {
                _countdownFrozen = true;
                // Saves the seconds remaining so the match clock can be paused. For example, if
                // endTime is 100 and Time.time is 40, then 60 is saved.
                _countdownFrozenTimeLeft = endTime - Time.time;
            }
            else {
                // Moves endTime forward by however long the freeze lasted. Unfreezing at 43 after
                // the example above gives endTime 103, so the clock resumes at 60.
                endTime = Time.time + _countdownFrozenTimeLeft;
                _countdownFrozen = false;
            }
        }
    }

    private void Start() {
        // Passthrough copies forward every call to the lasting instance, so they register no
        // network callbacks.
        if (Passthrough) return;
        
        NetworkManager.Singleton.ConnectionApprovalCallback = joinApproval;
        NetworkManager.Singleton.OnClientDisconnectCallback += clientDisconnect;
        myColor = defaultColor;
    }

    private void Update() {
        if (roundRunning && IsServer) {
            verifyExchangeEnd();
            updateTimeLeft();
        }
    }

    public void SetupGame() {
        // Scene copies hand the call on. The same forwarding is used by every public method below.
        if (Passthrough) {
            GetPersistentGameState().SetupGame();
            return;
        }

        // Any running match is shut down before the scene changes. The same applies before
        // starting or joining.
        if (roundRunning) forceEndGame();

        SceneManager.LoadSceneAsync(setupSceneName);
    }

    public void StartGame(int pointsToWin, int timeLength, bool multiplayer, bool _disableAi = false) {
        if (Passthrough) {
            GetPersistentGameState().StartGame(pointsToWin, timeLength, multiplayer, _disableAi);
            return;
        }
        
        if (roundRunning) forceEndGame();

        StartCoroutine(startGameAsync(pointsToWin, timeLength, multiplayer, _disableAi));
    }

    private IEnumerator startGameAsync(int pointsToWin, int timeLength, bool multiplayer, bool _disableAi) {
        var sceneLoad = SceneManager.LoadSceneAsync(gameSceneName);

        while (!sceneLoad.isDone) yield return null;
        
        NetworkManager.Singleton.GetComponent<UnityTransport>().SetConnectionData("127.0.0.1", port, "0.0.0.0");

        // NetworkConfig.ConnectionData should be set in the lobby object
        NetworkManager.Singleton.StartHost();

        homeColor.Value = myColor;
        
        if (!multiplayer) {
            visitorColor.Value = defaultColor;
            
            // Create AI Opponent
            var newAi = NetworkManager.Singleton.NetworkConfig.PlayerPrefab;
            var newLocation = PlayerSpawn.LocateSpawn(PlayerNumber.Visitor);
            aiPlayer = Instantiate(newAi, newLocation.position, newLocation.rotation);
            aiPlayer.GetComponent<PlayerController>().DisablePlayer();
            aiPlayer.GetComponent<AiController>().SetOpponent(NetworkManager.LocalClient.PlayerObject.gameObject);
            aiPlayer.GetComponent<AiController>().enabled = true;
            if (_disableAi) aiPlayer.GetComponent<AiController>().Disable();
            
            // The AI is set up before Spawn, so clients receive it already positioned and
            // configured.
            aiPlayer.GetComponent<NetworkObject>().Spawn();
        }

        multiplayerGame = multiplayer;
        this.pointsToWin = pointsToWin;
        waitingForOpponent = multiplayer;
        // In solo play the AI counts as ready at once, so the clock and scoring run immediately.
        opponentReady = !multiplayer;
        endTime = Time.time + timeLength;
        
        // These lambdas forward to the Action fields, so clearing those fields in forceEndGame
        // drops every outside subscriber.
        homeScore.OnValueChanged += (_, score) => homeScoreChanged?.Invoke(score);
        visitorScore.OnValueChanged += (_, score) => visitorScoreChanged?.Invoke(score);
        timeLeft.OnValueChanged += (_, timeLeft) => timeChanged?.Invoke(timeLeft);
        
        timeLeft.Value = timeLength;
        homeScore.Value = 0;
        visitorScore.Value = 0;
        
        roundRunning = true;
        // In multiplayer the first countdown waits for markVisitorReadyRpc instead.
        if (!multiplayer) countdownRpc();
    }

    public void JoinGame(string serverIp) {
        if (Passthrough) {
            GetPersistentGameState().JoinGame(serverIp);
            return;
        }

        if (roundRunning) forceEndGame();
        
        StartCoroutine(joinGameAsync(serverIp));
    }

    private IEnumerator joinGameAsync(string serverIp) {
        var sceneLoad = SceneManager.LoadSceneAsync(gameSceneName);

        while (!sceneLoad.isDone)
            yield return null;

        var msg = new connectionData();
        msg.myColor = myColor;
        NetworkManager.Singleton.NetworkConfig.ConnectionData = Encoding.UTF8.GetBytes(JsonUtility.ToJson(msg));

        NetworkManager.Singleton.GetComponent<UnityTransport>().SetConnectionData(serverIp, port, "0.0.0.0");

        NetworkManager.Singleton.StartClient();

        multiplayerGame = true;
        waitingForOpponent = false;
        opponentReady = true;
        roundRunning = true;
        
        homeScore.OnValueChanged += (_, score) => homeScoreChanged?.Invoke(score);
        visitorScore.OnValueChanged += (_, score) => visitorScoreChanged?.Invoke(score);
        timeLeft.OnValueChanged += (_, score) => timeChanged?.Invoke(score);

        // Wait until you're spawned in
        while (
            NetworkManager.LocalClient.PlayerObject == null
            || !NetworkManager.IsConnectedClient
        ) {
            yield return null;
        }

        // This runs only once the local player object exists, so the server can reset both
        // players' positions.
        markVisitorReadyRpc();
    }

    public void ReturnToStart() {
        if (Passthrough) {
            var persistentGameState = GetPersistentGameState();
            // If no lasting instance exists, the copy loads the start scene itself.
            if (persistentGameState != null) {
                persistentGameState.ReturnToStart();
                return;
            }

            SceneManager.LoadSceneAsync(startSceneName);
            return;
        }
        
        if (roundRunning) forceEndGame();

        SceneManager.LoadSceneAsync(startSceneName);
    }

    public void QuitGame() {
        if (Passthrough) {
            GetPersistentGameState().QuitGame();
            return;
        }
        Application.Quit();
    }

    /**
     * Sets what color you pick. Also sets the single-player opponent color.
     */
    public void SetColor(Color colorSetting) {
        if (Passthrough) {
            GetPersistentGameState().SetColor(colorSetting);
            return;
        }
        myColor = colorSetting;
    }

    public Color GetSelectedColor() {
        if (Passthrough) return GetPersistentGameState().GetSelectedColor();
        
        return myColor;
    }

    public Color GetPlayerColor(character characterChecking) {
        if (Passthrough) return GetPersistentGameState().GetPlayerColor(characterChecking);
        // Identify which player is this player 
        if (
            characterChecking.GetComponent<NetworkObject>() is { IsPlayerObject: true, OwnerClientId: 0UL }
        ) {
            return homeColor.Value;
        }

        return visitorColor.Value;
    }
    
    public void SubscribePlayerColor(character characterChecking, 
    NetworkVariable<Color>.OnValueChangedDelegate watcher) {
        if (Passthrough) {
            GetPersistentGameState().SubscribePlayerColor(characterChecking, watcher);
            return;
        }
        // Home color
        if (
            characterChecking.GetComponent<NetworkObject>() is { IsPlayerObject: true, OwnerClientId: 0UL }
        ) {
            homeColor.OnValueChanged += watcher;
            return;
        }
        // Visitor color
        visitorColor.OnValueChanged += watcher;
    }
    
    public void RegisterHit(SwordHitDetector detector) {
        if (Passthrough) {
            GetPersistentGameState().RegisterHit(detector);
            return;
        }
        // Idk how to write this but make sure that this is ONLY called from the sword that got hit
        if (IsServer && opponentReady) {
            // Generic code to return if any of its ancestors are that object
            var scored = detector.transform.IsChildOf(NetworkManager.LocalClient.PlayerObject.transform);

            // I SAID it had to be called FROM the collider, but called ON the server
            if (scored) exchangeHomeScored = true;
            else exchangeVisitorScored = true;
            
            // Only the first hit opens the exchange window (-1 means none is open). Later hits
            // before exchangeEnd add to the same exchange without pushing the window out.
            if (exchangeEnd == -1.0f) exchangeEnd = Time.time + exchangeEndDelay;
            
            ClientFlashRpc(scored);
        }
    }
    
    /// <summary>
    /// Makes the camera flash red or green
    /// </summary>
    [Rpc(SendTo.Everyone)]
    void ClientFlashRpc(bool homeScored) {
        var flash = FindAnyObjectByType<Flash>();
        if (flash != null) {
            var scoredGuh = IsServer;
            // The result depends on which side is watching. On the server the flash is green when
            // homeScored is false, and on a client it is green when homeScored is true.
            var flashGreen = homeScored != scoredGuh;
            flash.CameraFlash(flashGreen);
        }
    }
    
    // RPCS and Server Authoritative Methods

    public int GetHomeScore() {
        if (Passthrough) return GetPersistentGameState().GetHomeScore();
        
        return homeScore.Value;
    }

    public int GetVisitorScore() {
        if (Passthrough) return GetPersistentGameState().GetVisitorScore();
        
        return visitorScore.Value;
    }

    public int GetTimeLeft() {
        if (Passthrough) return GetPersistentGameState().GetTimeLeft();
        
        return timeLeft.Value;
    }

    public void SubscribeHomeScore(Action<int> watcher) {
        if (Passthrough) {
            GetPersistentGameState().SubscribeHomeScore(watcher);
            return;
        }
        
        homeScoreChanged += watcher;
    }
    
    public void SubscribeVisitorScore(Action<int> watcher) {
        if (Passthrough) {
            GetPersistentGameState().SubscribeVisitorScore(watcher);
            return;
        }
        
        visitorScoreChanged += watcher;
    }
    
    public void SubscribeTimeLeft(Action<int> watcher) {
        if (Passthrough) {
            GetPersistentGameState().SubscribeTimeLeft(watcher);
            return;
        }
        
        timeChanged += watcher;
    }

    public bool GetWon() {
        if (Passthrough) return GetPersistentGameState().GetWon();
        
        return won;
    }

    // Callback handler

    private void joinApproval(NetworkManager.ConnectionApprovalRequest request, NetworkManager.ConnectionApprovalResponse response) {
        // The host's own connection always passes and spawns at the home spawn, before any
        // multiplayer or capacity check.
        if (request.ClientNetworkId == NetworkManager.LocalClientId) {
            response.Approved = true;
            response.CreatePlayerObject = true;
            var location = PlayerSpawn.LocateSpawn(PlayerNumber.Home);
            response.Position = location.position;
            response.Rotation = location.rotation;
            return;
        }

        if (!multiplayerGame) {
            response.Approved = false;
            // The leading "^" marks the reason for clientDisconnect, which shows the rest of the
            // text as the kick reason.
            response.Reason = "^Game is not multiplayer";
            return;
        }
        
        if (!waitingForOpponent) {
            // Refuse further connections
            response.Approved = false;
            response.Reason = "^Game is full";
            return;
        }

        // Only the first visitor gets past this point, because clearing the flag makes every later
        // request fall into "Game is full".
        waitingForOpponent = false;
        response.Approved = true;
        // The payload is the JSON that joinGameAsync writes, and the visitor's chosen color is
        // taken from it.
        var msg = JsonUtility.FromJson<connectionData>(Encoding.UTF8.GetString(request.Payload));
        visitorColor.Value = msg.myColor;
        response.CreatePlayerObject = true;

        var location2 = PlayerSpawn.LocateSpawn(PlayerNumber.Visitor);
        response.Position = location2.position;
        response.Rotation = location2.rotation;
    }

    private void clientDisconnect(ulong obj) {
        if (!IsServer && NetworkManager.Singleton.DisconnectReason != string.Empty) {
            // Only reasons carrying the "^" marker are shown, with the marker removed by
            // Substring(1).
            if (NetworkManager.Singleton.DisconnectReason.StartsWith("^")) {
                var instance = DisconnectedUI.GetInstance();
                instance?.SetKickReason(NetworkManager.Singleton.DisconnectReason.Substring(1));
                return;
            }
        }

        // A client that loses its connection mid-round ends the game itself rather than waiting
        // for the server.
        if (!IsServer && roundRunning) {
            // Player disconnected from a single-player game
            endGameRpc(PlayerNumber.Visitor);
            return;
        }

        if (
            IsServer
            && !waitingForOpponent  // Set to "waitingForOpponent = false" after "waitingForOpponent = true" when they join
            && roundRunning
            && obj != NetworkManager.LocalClientId  // For some reason, OnClientDisconnect is called on the disconnecting client
            && multiplayerGame
        ) {
            // Used to be this player handled exchange end, but the client can't accept hits
            endGameRpc(PlayerNumber.Home);
        }
    }

    private void verifyExchangeEnd() {
        if (exchangeEnd != -1.0f && Time.time > exchangeEnd) {
            exchangeEnd = -1.0f;
            EndExchange();
        }
    }
    
    public void EndExchange() {
        // Home is usually the server (host of multiplayer game)
        if (exchangeHomeScored) {
            homeScore.Value += 1;
            exchangeHomeScored = false;
        }

        if (exchangeVisitorScored)
        {
            visitorScore.Value += 1;
            exchangeVisitorScored = false;
        }

        resetPlayerPositionsRpc();
        
        // Home wins first
        if (homeScore.Value >= pointsToWin && homeScore.Value > visitorScore.Value) {
            endGameRpc(PlayerNumber.Home);
            return;
        }
        if (visitorScore.Value >= pointsToWin && visitorScore.Value > homeScore.Value) {
            endGameRpc(PlayerNumber.Visitor);
            return;
        }

        countdownRpc();
    }

    private void updateTimeLeft() {
        // Rounds up, so 179.2 seconds left shows as 180 and the value reaches 0 only once the time
        // has really run out.
        var roundedTime = Mathf.CeilToInt(endTime - Time.time);
        // The clock stays still until an opponent is ready and while the between-round countdown
        // has it frozen.
        if (opponentReady && roundedTime != timeLeft.Value && !countdownFrozen)
        {
            timeLeft.Value = roundedTime;
            
            // When time runs out with the scores level the match never ends here, so play
            // continues until EndExchange sees a leader.
            if (roundedTime <= 0 && homeScore.Value != visitorScore.Value) {
                if (homeScore.Value > visitorScore.Value) endGameRpc(PlayerNumber.Home);
                else endGameRpc(PlayerNumber.Visitor);
            }
        }
    }

    [Rpc(SendTo.Server)]
    private void markVisitorReadyRpc() {
        resetPlayerPositionsRpc();
        opponentReady = true;
        // The clock restarts from the current timeLeft at the moment the visitor is ready. For
        // example, with 180 left the match runs 180 seconds from now, not from when the host
        // started.
        endTime = Time.time + timeLeft.Value;
        countdownRpc();
    }

    [Rpc(SendTo.Everyone)]
    private void resetPlayerPositionsRpc() {  // This needs to be called on the client, because the client is authoritative
        // Each peer moves only its own player, using the home spawn on the server and the visitor
        // spawn on the client.
        Transform locale;

        if (IsServer) {
            locale = PlayerSpawn.LocateSpawn(PlayerNumber.Home);
        }
        else {
            locale = PlayerSpawn.LocateSpawn(PlayerNumber.Visitor);
        }
        
        // Move player to start
        // I can think of three ways to do this:
        // Instantiate new players and do some hasty networking with them
        // Add components to move to a buffer, then move from that buffer, then back from the buffer (rather unreliable)
        // Teleportation the player

        var character = NetworkManager.LocalClient.PlayerObject.GetComponent<character>();
        // The sword holder is shifted by the same offset as the body, which keeps the sword in the
        // same place relative to the player.
        var translation = locale.position - character.transform.position;

            character.GetComponent<NetworkTransform>().SetState(locale.position, locale.rotation, teleportDisabled: false);
        
        var swordHolder = character.GetComponentInChildren<SwordHitDetector>().transform.parent.gameObject;

            swordHolder.GetComponent<NetworkTransform>().SetState(swordHolder.transform.position + translation, swordHolder.transform.rotation, teleportDisabled: false);
        
        var rb = swordHolder.GetComponent<Rigidbody>();

        // Velocities can only be written on a non-kinematic body.
        if (!rb.isKinematic) {  // Prevent having lots of annoying error messages ("rigidbody not movable")
            rb.linearVelocity = new Vector3(0, 0, 0);
            rb.angularVelocity = new Vector3(0, 0, 0);
        }
        
        // The AI exists only on the server in solo play, so clients skip this block.
        if (aiPlayer) {  // No clue how to check whether the object is null idk
            var aiLocation = PlayerSpawn.LocateSpawn(PlayerNumber.Visitor);
            var aiTranslation = aiLocation.position - aiPlayer.transform.position;
            
            aiPlayer.GetComponent<NetworkTransform>().SetState(aiLocation.position, aiLocation.rotation, teleportDisabled: false);
            
            var aiSwordHolder = aiPlayer.GetComponentInChildren<SwordHitDetector>().transform.parent.gameObject;
            
            aiSwordHolder.GetComponent<NetworkTransform>().SetState(aiSwordHolder.transform.position + aiTranslation, aiSwordHolder.transform.rotation, teleportDisabled: false);
            
            var aiRb = aiSwordHolder.GetComponent<Rigidbody>();

            if (!aiRb.isKinematic) {
                aiRb.linearVelocity = new Vector3(0, 0, 0);
                aiRb.angularVelocity = new Vector3(0, 0, 0);
            }
        }
    }

    [Rpc(SendTo.Everyone)]
    private void countdownRpc() {
        StartCoroutine(countdownAsync());
    }

    private IEnumerator countdownAsync() {
        // Pause the countdown
        if (countdownFrozen) yield break;
        
        // Only the server owns the clock, so only the server freezes it.
        if (IsServer)
            countdownFrozen = true;

        // Find countdown UI (should be exactly one) and call some method on it
        var countdowns = FindObjectsByType<CountdownUI>(FindObjectsSortMode.None);
        foreach (var countdown in countdowns)
            countdown.ShowCountdown();

        var myController = NetworkManager.LocalClient.PlayerObject.GetComponent<PlayerController>();

        myController.Freeze();
        // In solo play aiPlayer is expected to be set, since startGameAsync spawns it.
        if (!multiplayerGame) aiPlayer.GetComponent<AiController>().Freeze();

        yield return new WaitForSeconds(COUNTDOWN_TIME);

        myController.Unfreeze();
        if (!multiplayerGame) aiPlayer.GetComponent<AiController>().Unfreeze();
        
        if (IsServer)
            countdownFrozen = false;
    }

    private IEnumerator serverShutdownSequence() {
        var otherPlayers = true;
        var thisClient = NetworkManager.LocalClientId;
        var startTime = Time.time;

        // Allow other players in the Server to leave before shutting down the server
        // Eventually timeout
        while (Time.time < startTime + MAX_CLIENT_DISCONNECT_TIME && otherPlayers) {
            yield return null;
            otherPlayers = false;
            foreach (var clientId in NetworkManager.Singleton.ConnectedClientsIds) {
                if (clientId == NetworkManager.LocalClientId) continue;
                
                otherPlayers = true;
            }
        }
        
        // Shut down the server once all clients have left
        // It might be better to do the opposite so that clients don't try to talk to a server
        // that just left, but the network services probably recognize that the server doesn't exist
        NetworkManager.Singleton.Shutdown();
        
        SceneManager.LoadSceneAsync(winSceneName);
    }

    // Sometimes the server and the client disconnect from each other at different times
    private void forceEndGame() {
        // This resets match state and subscribers before shutting the network down, so a new host
        // or join starts fresh.
        roundRunning = false;
        aiPlayer = null;
        won = false;

        homeScoreChanged = null;
        visitorScoreChanged = null;
        timeChanged = null;
        
        NetworkManager.Singleton.Shutdown();
    }

    /// <summary>
    /// Returns the first instance that is not a passthrough copy, or null if there is none.
    /// </summary>
    public static GameState GetPersistentGameState() => FindObjectsByType<GameState>(FindObjectsSortMode.None).FirstOrDefault(instance => !instance.Passthrough);
}
