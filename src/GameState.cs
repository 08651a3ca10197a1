/*
 * Estimates the current server time as the last server time received plus a local delta. Every
 * frame adds to the delta, and each response with a positive time resets it. GameState is a lazily
 * created singleton.
 */
using UnityEngine;

public class GameState {
  private static GameState instance;

  public double ServerTime { get; set; }

  private NetworkResponse lastNetworkResponse;
  private float estimatedServerTimeDelta;

  public GameState() {
    estimatedServerTimeDelta = 0;
  }

  public static GameState Instance {
    get {
      if (instance == null) instance = new GameState();
      return instance;
    }
  }

  public void UpdateWithNetworkResponse(NetworkResponse response) {
    lastNetworkResponse = response;

    // Responses without a positive server time leave both the base and the delta unchanged.
    if (response.ServerTime > 0) {
      ServerTime = response.ServerTime;
      estimatedServerTimeDelta = 0;
    }
  }

  public void UpdateEstimatedServerTime() {
    estimatedServerTimeDelta += Time.deltaTime;
  }

  public float EstimatedServerTimeDelta { get { return estimatedServerTimeDelta; } }

  /// <summary>
  /// lastNetworkResponse is null until UpdateWithNetworkResponse has run, so this property and
  /// LastFailureReason need a recorded response first.
  /// </summary>
  public bool LastServerCallSucceeded { get { return lastNetworkResponse.IsSuccessful; } }
  public string LastFailureReason { get { return lastNetworkResponse.FailureReason; } }

  /// <summary>
  /// The cast truncates toward zero, e.g. base 1000 plus delta 2.7 gives 1002.
  /// </summary>
  public int EstimatedServerTime { get { return (int)(ServerTime + estimatedServerTimeDelta); } }
  public double EstimatedServerTimeDouble { get { return ServerTime + estimatedServerTimeDelta; } }

}
