/*
 * Pairs a transform name with a recursive flag, both set once by the constructor.
 */
using System;
using System.Xml.Serialization;

namespace SageInternal
{
	public class SageMixingTransfromConfig
	{
		public string m_szName;
		public bool m_bRecursive;

		public SageMixingTransfromConfig(String name, bool recursive)
		{
			m_szName = name;
			m_bRecursive = recursive;
		}
	}
}
