/*
 * Loads many well-path files into one list by passing each file to the single-file reader that
 * DataManagerIoFactory returns for the Xyz format. Both Load overloads drop any file for which
 * that reader returns the WellpathRaw.NoneExisting sentinel, so a file that fails to read or lacks
 * the expected header is left out of the result instead of stopping the batch.
 */
using System.Collections.Generic;
using System.IO;
using Dorvorio.Models.Wellpath;
using Dorvorio.Shared.Models.Internal.DataManagement;

namespace Dorvorio.IO.Wellpath
{
    /// <summary>
    /// This class loads a directory of well paths in Petrel ASCII format.
    /// </summary>
    public class WellpathCollectionIoPetrelAscii : IWellpathCollectionIoAsciiXYZ, IWellpathCollectionIo
    {
        private readonly IWellpathIoAsciiXYZ _ioWellpathIo;

        public WellpathCollectionIoPetrelAscii()
        {
            // The factory's Xyz case builds a WellpathIoPetrelDev, which implements
            // IWellpathIoAsciiXYZ, so this cast succeeds. Any other type there would leave the
            // field null.
            _ioWellpathIo = DataManagerIoFactory.GetWellpathIo(DataFormat.Xyz) as IWellpathIoAsciiXYZ;
        }

        public IList<IWellpathRaw> Load(string wellpathsFolder)
        {
            IList<IWellpathRaw> wellpathInformationList = new List<IWellpathRaw>();
            // Takes every file directly in the folder, not in subfolders, whatever its extension.
            var files = Directory.GetFiles(wellpathsFolder);

            foreach (var file in files)
            {
                var wellpathInformation = _ioWellpathIo.LoadFromFile(file);
                if (wellpathInformation != WellpathRaw.NoneExisting)
                {
                    wellpathInformationList.Add(wellpathInformation);
                }
            }

            return wellpathInformationList;
        }

        public IList<IWellpathRaw> Load(string[] wellpathFiles)
        {
            IList<IWellpathRaw> wellpathInformationList = new List<IWellpathRaw>();

            foreach (var file in wellpathFiles)
            {
                var wellpathInformation = _ioWellpathIo.LoadFromFile(file);
                if (wellpathInformation != WellpathRaw.NoneExisting)
                {
                    wellpathInformationList.Add(wellpathInformation);
                }
            }

            return wellpathInformationList;
        }

        public void SetDataColumns(int colMd, int colX, int colY, int colZ)
        {
            throw new System.NotSupportedException("Setting data columns is not supported for a well path collection.");
        }
    }
}
