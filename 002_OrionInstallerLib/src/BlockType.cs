using System;

namespace OrionInstallerLib
{
    /// <summary>
    /// Three severities ordered by their stored value: Block (0) &lt; TemporaryBlock (1) &lt;
    /// Warning (2). The operators and both CompareTo methods follow that order.
    /// </summary>
    public struct BlockType : IEquatable<BlockType>, IComparable, IComparable<BlockType>
    {
        public static BlockType Warning = new BlockType(warning);
        public static BlockType TemporaryBlock = new BlockType(tempBlock);
        public static BlockType Block = new BlockType(block);

        #region data goes here
        /// <summary>
        /// These values fix both the ordering and the hash codes, so renumbering them changes both.
        /// </summary>
        private const int block = 0;
        private const int tempBlock = 1;
        private const int warning = 2;
        private readonly int blockType;
        #endregion

        private BlockType(int blockType)
        {
            this.blockType = blockType;
        }

        /// <summary>
        /// The hash is the value itself, so equal instances always share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            return blockType;
        }

        public override bool Equals(object obj)
        {
            // See the full list of guidelines at
            //   http://go.microsoft.com/fwlink/?LinkID=85237  
            // and also the guidance for operator== at
            //   http://go.microsoft.com/fwlink/?LinkId=85238

            if (obj == null)
            {
                return false;
            }

            if (!(obj is BlockType))
            {
                return false;
            }

            return blockType == ((BlockType)obj).blockType;
        }

        // This method implements IEquatable<BlockType>.Equals. It does not
        // have to check for null values because they are not allowed by
        // the BlockType type.
        bool IEquatable<BlockType>.Equals(BlockType other)
        {
            return blockType == other.blockType;
        }

        // Implement the operator ==
        public static bool operator ==(BlockType bt1, BlockType bt2)
        {
            return bt1.blockType == bt2.blockType;
        }

        // Implement the operator !=
        public static bool operator !=(BlockType bt1, BlockType bt2)
        {
            return !(bt1 == bt2);
        }

        public static bool operator <(BlockType bt1, BlockType bt2)
        {
            return (bt1.blockType < bt2.blockType);
        }

        public static bool operator >(BlockType bt1, BlockType bt2)
        {
            return (bt1.blockType > bt2.blockType);
        }

        public static bool operator <=(BlockType bt1, BlockType bt2)
        {
            return (bt1.blockType <= bt2.blockType);
        }

        public static bool operator >=(BlockType bt1, BlockType bt2)
        {
            return (bt1.blockType >= bt2.blockType);
        }

        /// <summary>
        /// Unlike the generic overload, this one throws for null or non-BlockType arguments.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }
            if (!(obj is BlockType))
            {
                throw new ArgumentException("Argument is not of type BlockType.", "obj");
            }
            BlockType val = (BlockType)obj;
            if (this.blockType < val.blockType)
            {
                return -1;
            }

            if (this.blockType > val.blockType)
            {
                return 1;
            }

            // both are equal
            return 0;
        }

        int IComparable<BlockType>.CompareTo(BlockType other)
        {
            if (this.blockType < other.blockType)
            {
                return -1;
            }

            if (this.blockType > other.blockType)
            {
                return 1;
            }

            // both are equal
            return 0;
        }

        /// <summary>
        /// Parses a BlockType value from given string.
        /// </summary>
        /// <exception cref="System.ArgumentNullException">obj is a null reference.</exception>
        /// <exception cref="System.ArgumentException">Argument is not a string type or is an empty string.</exception>
        /// <param name="obj">Object that represents a string.</param>
        /// <returns>Return a BlockType instance representing the value in the string.</returns>
        public static BlockType Parse(object obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }
            if (!(obj is string))
            {
                throw new ArgumentException("Can parse only string arguments.", "obj");
            }
            string val = obj as string;
            if (string.IsNullOrWhiteSpace(val))
            {
                throw new ArgumentException("String is empty.", "obj");
            }
            // Matching is ordinal and case-sensitive, so "Block" does not match "block".
            if (string.CompareOrdinal(val, "block") == 0)
            {
                return BlockType.Block;
            }
            if (string.CompareOrdinal(val, "tempblock") == 0)
            {
                return BlockType.TemporaryBlock;
            }
            // Every other non-blank string, "warning" included, maps to Warning.
            return BlockType.Warning;
        }

        /// <summary>
        /// Tries parsing a BlockType value from given object.
        /// </summary>
        /// <returns>
        /// true if the obj parameter was converted successfully; otherwise, false.
        /// </returns>
        public static bool TryParse(object obj, out BlockType blockType)
        {
            try
            {
                blockType = Parse(obj);
                return true;
            }
            catch (ArgumentNullException)
            {
            }
            catch (ArgumentException)
            {
            }
            // default(BlockType) holds 0, so a failed parse leaves a value equal to Block.
            blockType = default(BlockType);
            return false;
        }

        /// <summary>
        /// The returned texts are the ones Parse accepts, so Parse(x.ToString()) gives x back for
        /// all three values.
        /// </summary>
        public override string ToString()
        {
            switch (blockType)
            {
                case block:
                    return "block";

                case tempBlock:
                    return "tempblock";

                case warning:
                    return "warning";

                default:
                    return string.Empty;
            }
        }
    }
}
