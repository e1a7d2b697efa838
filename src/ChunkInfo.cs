/*
 * Describes how one content item's data is split into numbered chunks, and lets callers enumerate
 * and delete those chunks. The enumerator walks ordinals 0 to NumberOfChunks−1 and calls GetChunk
 * for each one. GetChunk loads a chunk by primary key, taking the application and culture from
 * Parent. DeleteObject deletes each chunk it finds, committing one transaction per chunk.
 * Afterwards it joins this record to a new transaction if it has none.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;

using Nolics.ORMapper.Base;

namespace Telerik.Cms.Engine.Data
{
	/// <summary>
	/// Describes how the data of a content item is split into chunks.
	/// </summary>
	[NObject(TableName="sf_ChunkInfo")]
	[DataSource]
	public partial class ChunkInfo : IChunkInfo, IEnumerable<IChunkData>, IOdbEventDelete, IContentType
	{
		#region IEnumerable implementation
		public IEnumerator<IChunkData> GetEnumerator()
		{
			// Each enumerator keeps its own position and reads NumberOfChunks live, so separate
			// enumerations do not affect each other.
			return new ChunkEnumerator(this);
		}
		
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
		#endregion

        #region IOdbEventDelete Members
                
        public void DeleteObject()
        {
			IOdbClass arg = this;
            Transaction trans;

			for (int i = 0; i < this.NumberOfChunks; ++i)
			{
                // Returns null when no row matches this ordinal, so missing ordinals are skipped
                // instead of failing.
                ChunkData chunk = (ChunkData)QueryChunkData(i);
                if (chunk != null)
                {
                    // Reuses the chunk's current transaction if it already has one; otherwise a
                    // new transaction is created and joined to the chunk, because Delete and
                    // Commit need one.
                    trans = ((IOdbClass)chunk).CurrentTransaction;
                    if (trans == null)
                    {
                        trans = new Transaction();
                        trans.Join(chunk);
                    }

                    trans.Delete(chunk);
                    trans.Commit();
                    chunk = null;
                    trans = null;
                    GC.Collect();
                }
			}
            
            // Only joins a new transaction when this record is not already part of one.
            if (arg.CurrentTransaction == null)
            {
                trans = new Transaction();
                trans.Join(arg);
            }
        }
		#endregion

		#region private methods
        private IChunkData QueryChunkData(int ordinal)
		{
            ChunkDataQuery query = new ChunkDataQuery();
            query.Provider = ((IOdbView)this).Provider;
            // The query matches on Parent.ID, while GetChunk keys on this record's own ContentID;
            // it returns the first matching row.
            query.AndCondition("Application", QueryCondition.Equal, Parent.Application);
            query.AndCondition("ContentID", QueryCondition.Equal, Parent.ID);
            query.AndCondition("Ordinal", QueryCondition.Equal, ordinal);
            query.AndCondition("Culture", QueryCondition.Equal, Parent.LangID);
            query.LoadAll();
            
            if (query.Count <= 0)
                return null;
            else
                return query[0];
		}

		#endregion

        #region [-	IChunkInfo	-]

        public IChunkData GetChunk(int ordinal)
        {
            // Builds an object that holds only the key fields (ContentID, Ordinal, Application,
            // Culture), which LoadByPrimaryKey uses to find the stored chunk through the current
            // cache.
            ChunkData chunk = new ChunkData();
            chunk.ContentID = ContentID;
            chunk.Ordinal = ordinal;
            chunk.Application = Parent.Application;
            chunk.Culture = Parent.LangID;
            
            return (ChunkData)OdbClass.LoadByPrimaryKey(chunk, ((IOdbView)this).Provider, ObDataCache.Current);
        }

        public object Content
        {
            get;
            set;
        }

        #endregion

        #region Nested Type: ChunkEnumerator

        internal class ChunkEnumerator : IEnumerator<IChunkData>
        {
            private ChunkInfo info;
            private int chunkIndex;
            private IContent cnt;
            public ChunkEnumerator(ChunkInfo info)
            {
                this.info = info;
                // Starts at -1 so the first MoveNext moves to ordinal 0.
                this.chunkIndex = -1;
            }

            #region IEnumerator<IChunkData> Members

            public IChunkData Current
            {
                get
                {
                    
                    // Nothing is cached here, so every read of Current loads the chunk again.
                    return info.GetChunk(chunkIndex);
                }
            }

            #endregion

            #region IDisposable Members
            public void Dispose()
            {
            }
            #endregion

            #region IEnumerator members

            object IEnumerator.Current
            {
                get
                {
                    return this.Current;
                }
            }

            public bool MoveNext()
            {
                // Example: with NumberOfChunks 3, MoveNext returns true for 0, 1 and 2, then false
                // at 3.
                ++chunkIndex;
                if (chunkIndex < info.NumberOfChunks)
                    return true;
                return false;
            }

            public void Reset()
            {
                chunkIndex = -1;
            }
            #endregion
        }

        #endregion
    }
}
