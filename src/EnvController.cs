/*
 * Referees two Stage agents once per fixed step. It ends both episodes when a step limit passes,
 * forwards each side's cleared rows to the other as garbage rows, and settles a lost game with
 * opposite rewards before both boards are rebuilt.
 */
using UnityEngine;

public class EnvController : MonoBehaviour
{
    public Stage Agent_A;
    public Stage Agent_B;
    public int maxEnvironmentSteps;

    private int m_ResetTimer = 0;
    
    void Start()
    {
    }

    void FixedUpdate()
    {
        m_ResetTimer++;
        // A limit of 0 or less disables the timeout; with 100, the reset fires on the 101st step.
        if (m_ResetTimer > maxEnvironmentSteps  && maxEnvironmentSteps > 0)
        {
            m_ResetTimer = 0;
            Agent_A.EpisodeInterrupted();
            Agent_B.EpisodeInterrupted();
            Agent_A.ResetScene();
            Agent_B.ResetScene();
            // ResetScene leaves tileHeight and gameOver unchanged, so they are cleared here.
            Agent_A.tileHeight = -1;
            Agent_B.tileHeight = -1;
            Agent_A.gameOver = false;
            Agent_B.gameOver = false;
        }
        
        if (Agent_A.isCleared > 0) {
            Agent_A.AddReward(0.2f);
            Agent_B.CreateBlocks(Agent_A.isCleared);
            Agent_A.isCleared = 0;
        }

        if (Agent_B.isCleared > 0) {
            Agent_B.AddReward(0.2f);
            Agent_A.CreateBlocks(Agent_B.isCleared);
            Agent_B.isCleared = 0;
        }

        if (Agent_A.gameOver || Agent_B.gameOver) {
            // If both sides lose in the same step, both branches run and each net reward is 0.
            if (Agent_A.gameOver) {
                Agent_A.AddReward(-1.0f);
                Agent_B.AddReward(1.0f);
            }
            if (Agent_B.gameOver) {
                Agent_A.AddReward(1.0f);
                Agent_B.AddReward(-1.0f);
            }
            m_ResetTimer = 0;
            Agent_A.EndEpisode();
            Agent_B.EndEpisode();
            Agent_A.ResetScene();
            Agent_B.ResetScene();
            Agent_A.tileHeight = -1;
            Agent_B.tileHeight = -1;
            Agent_A.gameOver = false;
            Agent_B.gameOver = false;
        }
    }
}
