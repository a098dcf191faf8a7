using System;
using System.Collections.Generic;


namespace SageInternal
{
	public class SageHeap<T>
    {
        public SageHeap(int capacity, IComparer<T> comparer)
        {
            m_oList = new List<T>(capacity);
            m_oComparer = comparer;
        }

        public T this[int index]
        {
			get
			{
				if (index >= m_oList.Count || index < 0)
				{
					throw new ArgumentOutOfRangeException("Index is less than zero or Index is greater than Count.");
				}
				return m_oList[index];
			}
        }

        public int Count
        {
            get
            {
                return m_oList.Count;
            }
        }

        public bool Remove(T obj)
        {
			return m_oList.Remove(obj);
        }

        public bool Contains(T obj)
        {
			return m_oList.Contains(obj);
		}

        /// <summary>
        /// Throws when empty, like the list indexer.
        /// </summary>
        public T Peek()
        {
            return m_oList[0];
        }

        /// <summary>
        /// Inserts before the first item that compares greater, so the list stays ordered and Pop
        /// gives the cheapest; equal items keep the order they were pushed in.
        /// </summary>
        public void Push(T obj)
        {
			int index = 0;
			while (index < m_oList.Count && m_oComparer.Compare(m_oList[index], obj) <= 0)
			{
				index++;
			}
			m_oList.Insert(index, obj);
        }

        public T Pop()
        {
			// Takes index 0 and shifts the remaining items down, and throws when empty.
			T result = m_oList[0];
			m_oList.RemoveAt(0);
			return result;
        }

		
        private List<T> m_oList;
        private IComparer<T> m_oComparer;
	}
}
