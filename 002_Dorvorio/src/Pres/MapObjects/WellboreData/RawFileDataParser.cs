/*
 * Keeps one raw file and a parser taking file name then text, and parses on first access to Log,
 * caching only a non-null result.
 */
using System;
using Dorvorio.Models.WellLogs;

namespace Dorvorio.Pres.MapObjects.WellboreData
{
    public class RawFileDataParser
    {
        private RawFileData _data;
        private Func<string, string, AbstractLog> _parser;

        private AbstractLog _log;

        private AbstractLog Log => _log ?? (_log = _parser.Invoke(_data.FileName, _data.FileData));

        public RawFileDataParser(RawFileData data, Func<string, string, AbstractLog> parser)
        {
            _data = data;
            _parser = parser;
        }
    }
}
