-- Meta-data rows of one content item in every language; CntMetaDataQuery (a QueryProcedure) runs it.
-- Applied by the mapper's Upgrade(), as an embedded resource of this assembly.
CREATE OR REPLACE PROCEDURE sf_GetCntMetaData(IN _ContentID CHAR(36))
SELECT * FROM sf_GCMetaData WHERE ContentID = _ContentID
