/*
 * Keeps a table of named integer experiment values for a builder simulation. Lookups of missing or
 * empty names return 0, and empty names are never stored. Only the table is serialized, so
 * PostDeserialize must rebind the simulation after Load.
 */
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS
{
	public sealed class ExperimentManager : IRegisteredSerializable
	{
		RTSBuilderSim mSimulation;
		Dictionary<string, int> experiments = new Dictionary<string, int>();

        const ushort cVersion = 1;

        public ExperimentManager()
		{
		}

		public ExperimentManager (RTSBuilderSim sim)
		{
			mSimulation = sim;
		}

		public void PostDeserialize (RTSSimulation sim)
		{
			mSimulation = sim as RTSBuilderSim;
			if (mSimulation == null)
			{
				BFDebug.Assert("mSimulation == null");
			}
		}

		public void SetupExperiments()
		{

		}

		public int GetValueForExperiment(string experimentName)
		{
			//if the experiment hasn't been set, default to zero
			if (string.IsNullOrEmpty(experimentName))
			{
				return 0;
			}

			var value = 0;
			// TryGetValue sets value to 0 when the name is absent, which gives unset experiments
			// their zero default.
			experiments.TryGetValue(experimentName, out value);
			return value;
		}

		public void SetExperimentValue(string name, int value)
		{
			//if the experiment is null or empty, skip
			if (string.IsNullOrEmpty(name))
			{
				return;
			}

			//set the value in the dictionary
			experiments[name] = value;
		}

		#region Serialization
		// Serialization implementation -----------------------------------------
		public void Save(SerializationTypeRegistry registry, BinaryWriter writer)
		{
			writer.Write (cVersion);

			registry.WriteDictionary (writer, experiments);
		}

		//----------------------------------------------------------------------
		public void Load(SerializationTypeRegistry registry, BinaryReader reader)
		{
			ushort v = reader.ReadVersion(cVersion);
			// Streams with a version below 1 leave the current table as it is.
			if (v >= 1)
			{
				experiments = registry.ReadDictionary (reader, true, experiments);
			}
		}
		#endregion //Serialization
	}
}
