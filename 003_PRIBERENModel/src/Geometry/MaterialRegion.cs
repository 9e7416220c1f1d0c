/*
 * A MaterialRegion is an ordered chain of 2D line and arc segments with cached start and end
 * points, and Valid marks a chain that closes on itself. Regions grow through Append, which joins
 * another region at a shared end point within epsilon and flips it when needed. MaterialRegions
 * turns loose segments into regions by merging until nothing more connects, then moves the region
 * with the largest bounding box to the front. MaterialRegionComparer treats regions as equal when
 * their segment sequences match.
 */
using PRIBEREN.NetMath;
using PRIBEREN.Model.Algorithms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Collections;

namespace PRIBEREN.Model.Geometry
{
    [DataContract(Namespace = "")]
    [KnownType(typeof(LineSegment2D))]
    [KnownType(typeof(Arc2D))]
    public class MaterialRegion : IEnumerable<ISegment2D>
    {
        /// <summary>
        /// Only the chain is serialized; the cached points and Valid are rebuilt from it in
        /// OnDeserialized.
        /// </summary>
        [DataMember]
        private IList<ISegment2D> _Chain = new List<ISegment2D>();

        /// <summary>
        /// Valid is not computed here and stays false until Copy, CreateEdge, Append or
        /// deserialization updates it.
        /// </summary>
        internal MaterialRegion(ISegment2D segment)
        {
            _Chain.Add(segment);
            StartPoint = segment.StartPoint;
            EndPoint = segment.EndPoint;
        }

        /// <summary>
        /// Each segment is copied, so transforming or swapping the copy leaves this region
        /// untouched; the end points and Valid are recomputed.
        /// </summary>
        public MaterialRegion Copy()
        {
            MaterialRegion region = null;
            foreach (ISegment2D item in _Chain)
            {
                if (region == null)
                {
                    region = new MaterialRegion(item.Copy());
                }
                else
                {
                    region._Chain.Add(item.Copy());
                }   
                
            }

            region.StartPoint = region._Chain.First().StartPoint;
            region.EndPoint = region._Chain.Last ().EndPoint;
            region.UpdateValidityState();
            return region;
        }
              
        /// <summary>
        /// Builds a thin closed region around the segment at index. It returns null when index is
        /// out of range or the segment is neither a line nor an arc.
        /// </summary>
        public MaterialRegion CreateEdge(int index)
        {
            MaterialRegion region = null;

            for (int i = 0; i < _Chain.Count; i++)
            {
                if (i == index)
                {
                    region = new MaterialRegion(_Chain.ElementAt(i).Copy());
                    MaterialRegion preOffsetReg = new MaterialRegion(_Chain.ElementAt(i).Copy());


                    if (_Chain.ElementAt(i) is LineSegment2D lineSeg)
                    {
                        // For a line, the segment is shifted by 0.001 along its left normal and
                        // closed into a rectangle. Example: (0,0) to (10,0) gives offX 0 and offY
                        // 0.001. The chain then runs (0,0), (10,0), (10,0.001), (0,0.001) and back
                        // to (0,0), which makes the region Valid.
                        double dirX = lineSeg.EndPoint.X - lineSeg.StartPoint.X;
                        double dirY = lineSeg.EndPoint.Y - lineSeg.StartPoint.Y;
                        double dirLen = Math.Sqrt(dirX * dirX + dirY * dirY);
                        const double offset = 0.001;
                        double offX = offset * dirY / dirLen;
                        double offY = offset * dirX / dirLen;

                        Point2D p1 = new Point2D(lineSeg.EndPoint.X-offX , lineSeg.EndPoint.Y+offY);
                        Point2D p2 = new Point2D(lineSeg.StartPoint.X - offX, lineSeg.StartPoint.Y+offY);

                        LineSegment2D line1 = new LineSegment2D(lineSeg.EndPoint,p1);
                        LineSegment2D line2 = new LineSegment2D(p1, p2);
                        LineSegment2D line3 = new LineSegment2D(p2, lineSeg.StartPoint);

                        region._Chain.Add(line1);
                        region._Chain.Add(line2);
                        region._Chain.Add(line3);
                        region.EndPoint = region._Chain.Last().EndPoint;
                        region.UpdateValidityState();
                    }
                    else if (_Chain.ElementAt(i) is Arc2D arcSeg)
                    {
                        
                         double dirY = arcSeg.EndPoint.X - arcSeg.StartPoint.X;
                        double dirX = arcSeg.EndPoint.Y - arcSeg.StartPoint.Y;
                        double dirLen = Math.Sqrt(dirX * dirX + dirY * dirY);


                        // For an arc, the vector from the centre to the arc midpoint is scaled by
                        // 0.001 over the chord length. Its length r is added to the radius, giving
                        // a concentric outer arc with the same angles.
                        double offX = arcSeg.MiddlePoint.X - arcSeg.Center.X;
                        double offY = arcSeg.MiddlePoint.Y - arcSeg.Center.Y;

                        const double offset = 0.001;

                        offX = offX*offset / dirLen;
                        offY = offY*offset / dirLen;

                        double r = Math.Sqrt(offX * offX + offY * offY);


                        Arc2D offArc1 = _Chain.ElementAt(i).Copy() as Arc2D;
                        Matrix2D translateMtx = Matrix2D.CreateTranslation(new Vector2D(offX, offY));
                        offArc1.Transform(translateMtx);
                        offArc1.GetData(out Point2D center, out double radiusLe, out double arcStartAng, out double arcLenAng);
                        Arc2D offArc = new Arc2D(arcSeg.Center, radiusLe + r, arcStartAng, arcLenAng);

                        LineSegment2D line = null;
                        // The outer arc is turned so that it starts nearest the original arc's
                        // end, which lets the four pieces form one loop.
                        if (arcSeg.EndPoint.DistanceTo(offArc.StartPoint) > arcSeg.EndPoint.DistanceTo(offArc.EndPoint))
                        {
                            offArc.SwapDirection();
                        }

                        // The collection initializer adds offArc after the connecting line the
                        // constructor already placed rather than replacing the chain. The order is
                        // connector, outer arc, connector, original arc.
                        MaterialRegion preOffsetReg2 = new MaterialRegion(new LineSegment2D(arcSeg.EndPoint, offArc.StartPoint))
                        {
                            _Chain = { offArc }
                        };

                        line = new LineSegment2D(offArc.EndPoint, arcSeg.StartPoint);

                        preOffsetReg2._Chain.Add(line);
                        preOffsetReg2._Chain.Add(arcSeg);

                        // What is returned is this closed arc band after OffsetCalculator applies
                        // an offset of 0.00005, not the band itself.
                        region = OffsetCalculator.CalculateOffset(preOffsetReg2, 0.00005);

                    }

                    i = _Chain.Count();
                }
            }
           
            return region;
        }
        /// <summary>
        /// Any pairing of the two regions' end points within epsilon counts, in either direction.
        /// </summary>
        private bool IsNeighbour(MaterialRegion other)
        {
            if (StartPoint.Equals(other.StartPoint, epsilon))
            {
                return true;
            }

            if (StartPoint.Equals(other.EndPoint, epsilon))
            {
                return true;
            }

            if (EndPoint.Equals(other.StartPoint, epsilon))
            {
                return true;
            }

            if (EndPoint.Equals(other.EndPoint, epsilon))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false and changes nothing when no end points meet. Otherwise region is flipped
        /// if needed, so that it continues from this end or leads into this start. Its segments are
        /// reversed in place and then shared, not copied. Example: this region A to B and region A
        /// to C share a start, so region becomes C to A and goes in front, giving C, A, B.
        /// </summary>
        internal bool Append(MaterialRegion region)
        {
            if (!IsNeighbour(region))
            {
                return false;
            }

            if (StartPoint.Equals(region.StartPoint, epsilon) || EndPoint.Equals(region.EndPoint, epsilon))
            {
                region.SwapDirection();
            }


            if (EndPoint.Equals(region.StartPoint, epsilon))
            {
                foreach (ISegment2D segment in region._Chain)
                {
                    _Chain.Add(segment);
                }
            }
            else if (StartPoint.Equals(region.EndPoint, epsilon))
            {
                // Inserting the reversed sequence one by one at position 0 keeps the region's own
                // order at the front.
                foreach (ISegment2D segment in region._Chain.Reverse())
                {
                    _Chain.Insert(0, segment);
                }
            }


            StartPoint = _Chain.First().StartPoint;
            EndPoint = _Chain.Last().EndPoint;
            UpdateValidityState();

            return true;
        }

        /// <summary>
        /// Reverses every segment and then the list order, so the chain stays connected end to
        /// start.
        /// </summary>
        public void SwapDirection()
        {
            foreach (var segment in _Chain)
            {
                segment.SwapDirection();
            }

            if (_Chain.Count > 1)
            {
                _Chain = _Chain.Reverse().ToList();
            }
            StartPoint = _Chain.First().StartPoint;
            EndPoint = _Chain.Last().EndPoint;
        }

        /// <summary>
        /// Segments are joined in the given order. A segment touching neither end of the chain
        /// built so far is dropped, because Append's result is ignored. Example: A to B, C to D, B
        /// to C gives A, B, C, and C to D is lost. An empty collection returns null.
        /// </summary>
        public static MaterialRegion ToMaterialRegion(ICollection<ISegment2D> segments)
        {
            if (segments.Count > 0)
            {
                MaterialRegion region = new MaterialRegion(segments.First());
                foreach (ISegment2D segment in segments.Skip(1))
                {
                    region.Append(new MaterialRegion(segment));
                }

                return region;
            }

            return null;
        }

        public IEnumerator<ISegment2D> GetEnumerator()
        {
            return _Chain.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _Chain.GetEnumerator();
        }
        public int GetSegmentCount()
        {
            return _Chain.Count();
        }

        public Point2D StartPoint { get; private set; }
        public Point2D EndPoint { get; private set;  }
        public bool Valid { get; private set; }
       
        private const double epsilon = 0.00001;


        public void Transform(Matrix2D mtx)
        {
            foreach (var segment in _Chain)
            {
                segment.Transform(mtx);
            }
            StartPoint = StartPoint.Transformed(mtx);
            EndPoint= EndPoint.Transformed(mtx);
        }

        private void UpdateValidityState()
        {
            // Closure uses 0.000001, ten times tighter than the joining epsilon, so a chain joined
            // within epsilon can still be invalid.
            Valid = StartPoint.Equals(EndPoint, 0.000001);
        }

        public BBox2D GetBBox() => ExtendBBox(new BBox2D());

        public BBox2D ExtendBBox(BBox2D bbox)
        {
            return _Chain.ExtendBBox(bbox);
        }
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            StartPoint = _Chain.First().StartPoint;
            EndPoint = _Chain.Last().EndPoint;
            UpdateValidityState();
        }
    }
        

    public class MaterialRegions : List<MaterialRegion>
    {
        public MaterialRegions()
        {
        }

        /// <summary>
        /// A null list or null entries add nothing.
        /// </summary>
        internal MaterialRegions(List<MaterialRegion> data)
        {
            if (data != null)
            {
                foreach (var item in data)
                {
                    if (item != null)
                    {
                        this.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// The first pass adds each segment to the first region that accepts it, or else starts a
        /// new region. Pieces that only connect through later segments stay apart. The second pass
        /// therefore takes the front region, tries to append it to another, and otherwise moves it
        /// to the back, until a full pass merges nothing. Example: A to B, C to D, B to C leave A
        /// to C and C to D, which the second pass merges into A to D.
        /// </summary>
        internal MaterialRegions(IReadOnlyCollection<ISegment2D> segments)
        {
            foreach (var segment in segments)
            {
                MaterialRegion newRegion = new MaterialRegion(segment);
                foreach (var region in this)
                {
                    if (region.Append(newRegion))
                    {
                        newRegion = null;
                        break;
                    }
                }
                if (newRegion != null)
                {
                    this.Add(newRegion);
                }
            }

            bool cont = true;
            while (cont)
            {
                cont = false;
                int notChecked = this.Count;
                for (int i = 0; i < notChecked; i++)
                {
                    MaterialRegion region = this.First();
                    this.RemoveAt(0);

                    bool Added = false;
                    foreach (var item in this)
                    {
                        Added = item.Append(region);
                        if (Added) break;
                    }
                    if (Added)
                    {
                        cont = true;
                    }
                    else
                    {
                        Add(region);
                    }
                }
            }

            // FixRegionOrder reads the first element, so it runs only on a non-empty list.
            if (this != null &&  this.Count > 0)
            {
                FixRegionOrder();
            }
        }

        public MaterialRegions Copy()
        {
            MaterialRegions result = new MaterialRegions();
            foreach (var region in this)
            {
                result.Add(region?.Copy());
            }
            return result;
        }

        /// <summary>
        /// Swaps the region with the largest bounding-box area into index 0, with ties keeping the
        /// earliest. The former first region takes the vacated place.
        /// </summary>
        private void FixRegionOrder()
        {
            int holeIndex = 0;
            int count = Count;
            double area = this[0].GetBBox().Area;
            for (int i = 1; i < count; i++)
            {
                double area1 = this[i].GetBBox().Area;
                if (area1 > area)
                {
                    holeIndex = i;
                    area = area1;
                }
            }

            MaterialRegion holeRegion = this[0];
            this[0] = this[holeIndex];
            this[holeIndex] = holeRegion;
        }
    }

    class MaterialRegionComparer : IEqualityComparer<MaterialRegion>
    {
        public bool Equals(MaterialRegion x, MaterialRegion y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x == null)
            {
                return false;
            }

            if (y == null)
            {
                return false;
            }

            return x.SequenceEqual(y);
        }

        /// <summary>
        /// Equal regions have equal segment counts, so the count is a consistent hash.
        /// </summary>
        public int GetHashCode(MaterialRegion obj)
        {
            return obj.GetSegmentCount();
        }
    }
}
