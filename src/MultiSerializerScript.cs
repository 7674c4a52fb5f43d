using UnityEngine;

/// <summary>
/// Relays the local bow state to the other player and forwards that player's match events to
/// MultiGameContPhoton through buffered RPCs.
/// </summary>
public class MultiSerializerScript : Photon.MonoBehaviour {
	
	private int serializeCounter;

	void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) {
		// controlling player object 
		if (MultiGameContPhoton.instance.IsGameOver || MultiGameContPhoton.instance.IsGamePaused) {
			return;
		}

		// Writer and reader must agree on each call, but the writer sends only on every third
		// call, so the reader may take a value that was never sent.
		if (stream.isWriting ) {
			serializeCounter += 1;

			// Sending on every third write only cuts traffic to a third of the serialize rate; the
			// counter is reset to keep it small.
			if (serializeCounter % 3 == 0) {
				// send bow rotation state
				stream.SendNext (MultiGameContPhoton.instance.BowState);

				serializeCounter = 0;
			}
		}else{
			// Only states 1 to 4 drive the enemy bow; any other byte is read and ignored.
			byte bowStateByte = (byte) stream.ReceiveNext ();

			if (bowStateByte == 1) {
				MultiGameContPhoton.instance.BowPullEnemy1 ();
			} else if (bowStateByte == 2){
				MultiGameContPhoton.instance.BowPullEnemy2();
			} else if (bowStateByte == 3){
				MultiGameContPhoton.instance.BowPullEnemy3();
			} else if (bowStateByte == 4){
				MultiGameContPhoton.instance.BowPullEnemy4();
			}
		}
	}


	//// RPCs ////

	// send pos request
	public void SendPosAndNameRequestRPC () {
		// OthersBuffered keeps the call on the server, so a player who joins later still gets it,
		// and in the order it was sent.
		photonView.RPC ("PosAndNameReqReceived", PhotonTargets.OthersBuffered);
	}
	
	// send get player pos
	public void SendPlayerPosAndNAmeRPC (Vector3 pos, string pName) {
		// Position is sent before the name, and buffering keeps that order for the receiver.
		photonView.RPC ("SetEnemyStartPosition", PhotonTargets.OthersBuffered, pos);
		photonView.RPC ("SetEnemyName", PhotonTargets.OthersBuffered, pName);
	}

	// send enemy killed
	public void SendPlayerKilledRPC() {
		photonView.RPC ("PlayerKilled", PhotonTargets.OthersBuffered);
	}

	// send rematch accept / rejcet
	public void SendRematchRPC(bool accept) {
		photonView.RPC ("Rematch", PhotonTargets.OthersBuffered, accept);
	}

	// send current items RPC
	public void SendCurrentItemsRPC (int[] items) {
		photonView.RPC ("CurrentItems", PhotonTargets.OthersBuffered, items);
	}


	//// RPCs end ////


	//// RPCes ////

	[PunRPC]
	// pos and name request received
	private void PosAndNameReqReceived () {
		MultiGameContPhoton.instance.PosAndNameReqReceived ();
	}

	[PunRPC]
	// set the second player controller starting position
	private void SetEnemyStartPosition(Vector3 pos){
		MultiGameContPhoton.instance.SetEnemyStartPosition (pos);
	}

	[PunRPC]
	// sets name of the enemy player
	private void SetEnemyName (string eName) {
		MultiGameContPhoton.instance.SetEnemyName (eName);
	}

	[PunRPC]
	// player killed
	private void PlayerKilled () {
		MultiGameContPhoton.instance.PlayerKilled ();
	}

	[PunRPC]
	// rematch accepted or rejected
	private void Rematch (bool accept) {
		MultiGameContPhoton.instance.ReceivedRematchRPC (accept);
	}

	[PunRPC]
	// items list from enemy
	private void CurrentItems (int[] items) {
		MultiGameContPhoton.instance.EnemyCurrentItemsListReceived (items);
	}

	//// RPCes end ////
}
