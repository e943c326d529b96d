// Stands in for ML-Agents here, with only the members that the scripts, the example and the tests
// call. No trained model and no trainer can be had here, so an agent's Heuristic is its policy.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Sensors;

namespace Unity.MLAgents
{
    public class Academy
    {
        private static Academy s_Instance;
        internal readonly List<Agent> agents = new List<Agent>();
        private int m_StepCount;

        public static Academy Instance
        {
            get { return s_Instance ?? (s_Instance = new Academy()); }
        }

        /// <summary>
        /// Raised with the step count at the start of each Academy step.
        /// </summary>
        public event Action<int> AgentPreStep;

        /// <summary>
        /// False: no trainer is connected. Settable, so that the trainer's branch can be run.
        /// </summary>
        public bool IsCommunicatorOn { get; set; }

        internal static void Reset()
        {
            s_Instance = null;
        }

        /// <summary>
        /// Every agent that asked for a decision observes, decides and acts.
        /// </summary>
        internal void EnvironmentStep()
        {
            AgentPreStep?.Invoke(m_StepCount++);
            foreach (Agent agent in agents.ToArray())
            {
                agent.Decide();
            }
        }
    }

    public class Agent : MonoBehaviour
    {
        private bool m_Initialized;
        private bool m_DecisionRequested;
        private float m_Reward;

        protected virtual void OnEnable()
        {
            if (!m_Initialized)
            {
                m_Initialized = true;
                Academy.Instance.agents.Add(this);
                Initialize();
            }
        }

        public virtual void Initialize() { }
        public virtual void CollectObservations(VectorSensor sensor) { }
        public virtual void OnActionReceived(ActionBuffers actions) { }
        public virtual void Heuristic(in ActionBuffers actionsOut) { }
        public virtual void OnEpisodeBegin() { }

        /// <summary>
        /// The decision is made at the next Academy step.
        /// </summary>
        public void RequestDecision()
        {
            m_DecisionRequested = true;
        }

        public void AddReward(float increment)
        {
            m_Reward += increment;
        }

        public float GetCumulativeReward()
        {
            return m_Reward;
        }

        public void EndEpisode()
        {
            End(false);
        }

        public void EpisodeInterrupted()
        {
            End(true);
        }

        /// <summary>
        /// Prints what a trainer would record, then begins the next episode at once.
        /// </summary>
        private void End(bool interrupted)
        {
            Console.WriteLine(name + ": episode reward " + m_Reward.ToString(CultureInfo.InvariantCulture)
                + ", interrupted " + interrupted);
            m_Reward = 0f;
            OnEpisodeBegin();
        }

        internal void Decide()
        {
            if (!m_DecisionRequested)
            {
                return;
            }
            m_DecisionRequested = false;
            CollectObservations(new VectorSensor());
            ActionBuffers actions = new ActionBuffers(new int[1]);
            Heuristic(in actions);
            OnActionReceived(actions);
        }
    }
}

namespace Unity.MLAgents.Actuators
{
    public struct ActionSegment<T> where T : struct
    {
        private readonly T[] m_Array;

        public ActionSegment(T[] array)
        {
            m_Array = array;
        }

        public T this[int index]
        {
            get { return m_Array[index]; }
            set { m_Array[index] = value; }
        }
    }

    public struct ActionBuffers
    {
        /// <summary>
        /// One discrete branch for each entry.
        /// </summary>
        public ActionBuffers(int[] discreteActions)
        {
            DiscreteActions = new ActionSegment<int>(discreteActions);
        }

        public ActionSegment<int> DiscreteActions { get; }
    }
}

namespace Unity.MLAgents.Sensors
{
    public class VectorSensor
    {
        public readonly List<float> observations = new List<float>();

        public void AddObservation(int observation)
        {
            observations.Add(observation);
        }
    }
}
