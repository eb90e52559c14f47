// The record of one media item in the media cache: callers name it MpsMediaCacheRecord.
global using MpsMediaCacheRecord = ProjectSys.MediaDataRecord;
