/*
 * Turns a Rewired player's four option buttons into actions chosen by the UI's current screen. On
 * "Offline" each press is only logged. On "OfflineMatch" a press submits that option number as
 * this player's answer through UI.instance.ChoosenAnswer. Update waits until Rewired is ready and
 * the player is found, then reads the buttons before acting on them.
 */
using UnityEngine;
using Rewired;

public class PlayerController : MonoBehaviour
{
    /// <summary>
    /// Rewired player index read by this component; it is also sent to ChoosenAnswer as the
    /// answering player.
    /// </summary>
    public int playerId;

    private Player player;
    
    /// <summary>
    /// Set by GetInput and read by ProcessInput within the same Update; they are refreshed only on
    /// the two handled screens.
    /// </summary>
    bool option1;
    bool option2;
    bool option3;
    bool option4;

    void Awake()
    {
        // Looked up once Rewired is initialized, so changing playerId after that has no effect.
        if(ReInput.isReady) player = ReInput.players.GetPlayer(playerId);
    }

    void Update()
    {
        if(!ReInput.isReady) return;
        // Retries the lookup each frame in case Rewired was not ready during Awake.
        if(player == null) player = ReInput.players.GetPlayer(playerId);
        if(player == null) return;

        GetInput();
        ProcessInput();
    }

    private void GetInput()
    {
        if(UI.instance.currentScreen.Equals("Offline"))
        {
            // GetButtonDown is true only on the frame the button goes down, so holding it does not
            // repeat.
            option1 = player.GetButtonDown("Option1");
            option2 = player.GetButtonDown("Option2");
            option3 = player.GetButtonDown("Option3");
            option4 = player.GetButtonDown("Option4");
        }
        else if(UI.instance.currentScreen.Equals("OfflineMatch"))
        {
            option1 = player.GetButtonDown("Option1");
            option2 = player.GetButtonDown("Option2");
            option3 = player.GetButtonDown("Option3");
            option4 = player.GetButtonDown("Option4");
        }
    }

    private void ProcessInput()
    {
        if(UI.instance.currentScreen.Equals("Offline"))
        {
            if(option1)
            {
                Debug.Log("Botão Y pressionado no player: " + player.name);
            }

            if(option2)
            {
                Debug.Log("Botão X pressionado no player: " + player.name);
            }

            if(option3)
            {
                Debug.Log("Botão B pressionado no player: " + player.name);
            }

            if(option4)
            {
                Debug.Log("Botão A pressionado no player: " + player.name);
            }            
        }
        else if(UI.instance.currentScreen.Equals("OfflineMatch"))
        {
            // At most one answer per frame: if buttons go down together the lowest option wins,
            // e.g. Option2 and Option4 send 2.
            if(option1)
            {
                Debug.Log("PlayerId do Controller: " + playerId);
                UI.instance.ChoosenAnswer(playerId, 1);
            }
            else if(option2)
            {
                Debug.Log("PlayerId do Controller: " + playerId);
                UI.instance.ChoosenAnswer(playerId, 2);
            }
            else if(option3)
            {
                Debug.Log("PlayerId do Controller: " + playerId);
                UI.instance.ChoosenAnswer(playerId, 3);
            }
            else if(option4)
            {
                Debug.Log("PlayerId do Controller: " + playerId);
                UI.instance.ChoosenAnswer(playerId, 4);
            }
        }
    }
}
