/*
 * Holds an agent's Guid identifier together with a list of AgentKey entries for other agents, as
 * plain mutable properties with no validation.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using WelbeRia.PowerSyncPro.Driver.Data;

namespace DirectorySync
{
    public class AgentInfo
    {
        private List<AgentKey> _otherAgentDetails;
        private Guid _agentId;

        /// <summary>
        /// The getter hands out the stored list itself, so changes a caller makes to it show up in
        /// this instance; it is null until assigned.
        /// </summary>
        public List<AgentKey> OtherAgentDetails
        {
            get
            {
                return _otherAgentDetails;
            }

            set
            {
                _otherAgentDetails = value;
            }
        }

        public Guid AgentId
        {
            get
            {
                return _agentId;
            }

            set
            {
                _agentId = value;
            }
        }
    }
}
