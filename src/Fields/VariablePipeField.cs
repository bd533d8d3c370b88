/*
 * Builds a tube along a polyline whose radius is linearly interpolated between stations placed by
 * normalized arc length. The constructor validates the inputs, removes repeated points and splits
 * each path segment wherever a radius station falls inside it. Each piece is stored as a start
 * point, unit direction, length and two end radii. Evaluate takes the minimum over all pieces,
 * each treated as a cone capped by spheres, so overlapping pieces merge into one solid.
 */
using Ghostfield.Core.Geometry;
namespace Ghostfield.Core.Fields;
/// <summary>Swept tube whose radius varies along the path between given radius stations.</summary>
public sealed class VariablePipeField:IField3d{private readonly (Vec3 A,Vec3 Unit,double Length,double StartRadius,double EndRadius)[] segments;
 /// <summary>
 /// Union of the boxes around each piece's two end spheres, which enclose the capped cone between
 /// them.
 /// </summary>
 public Bounds3 Bounds{get;}
 /// <summary>Whether the path ends are joined into a loop.</summary>
 public bool Closed{get;}public int SegmentCount=>segments.Length;
 /// <summary>
 /// Each input is read up to 514 items, so an oversized sequence fails the 513 limit without being
 /// fully enumerated. Default positions spread the radii evenly; for example, three radii get 0,
 /// 0.5 and 1. A matching first and last point also closes the loop. The lengths array holds
 /// cumulative arc length from the first point.
 /// </summary>
 public VariablePipeField(IEnumerable<Vec3> points,IEnumerable<double> radii,IEnumerable<double>? positions=null,bool closed=false){ArgumentNullException.ThrowIfNull(points);ArgumentNullException.ThrowIfNull(radii);var source=points.Take(514).ToArray();if(source.Length<2||source.Length>513||source.Any(p=>!p.IsFinite))throw new ArgumentException("Pipe needs 2–513 finite path points.");var rs=radii.Take(514).ToArray();if(rs.Length==0||rs.Length>513||rs.Any(r=>!double.IsFinite(r)||r<=0))throw new ArgumentException("Supply 1–513 positive finite radii.");var ts=positions?.Take(514).ToArray()??[];if(ts.Length==0)ts=rs.Length==1?[0]:Enumerable.Range(0,rs.Length).Select(i=>(double)i/(rs.Length-1)).ToArray();if(ts.Length!=rs.Length||ts.Any(t=>!double.IsFinite(t)||t<0||t>1))throw new ArgumentException("Positions must match Radii and lie between 0 and 1.");if(ts[0]!=0||(ts.Length>1&&ts[^1]!=1))throw new ArgumentException("Radius positions must start at 0 and end at 1 (one radius uses position 0).");for(int i=1;i<ts.Length;i++)if(ts[i]<=ts[i-1])throw new ArgumentException("Radius positions must be strictly increasing.");Closed=closed||source[0]==source[^1];if(Closed&&rs.Length>1&&rs[0]!=rs[^1])throw new ArgumentException("Closed pipe profiles must have matching first and last radii at 0 and 1.");var compact=new List<Vec3>{source[0]};foreach(var point in source.Skip(1))if(point!=compact[^1])compact.Add(point);if(Closed&&compact[^1]!=compact[0])compact.Add(compact[0]);if(compact.Count<2||compact.Count-1>512)throw new ArgumentException("Pipe needs a non-zero path with at most 512 segments.");var lengths=new double[compact.Count];for(int i=1;i<compact.Count;i++){double segment=(compact[i]-compact[i-1]).Length;if(!double.IsFinite(segment)||segment<=0)throw new ArgumentException("Pipe segment exceeds numeric range.");lengths[i]=lengths[i-1]+segment;}double total=lengths[^1];if(!double.IsFinite(total))throw new ArgumentException("Pipe length exceeds numeric range.");double Radius(double t)=>rs.Length==1?rs[0]:Interpolate(t);
  // An exact station hit returns its radius; otherwise the radius blends linearly between
  // neighbouring stations, so t 0.25 between radius 1 at 0 and radius 3 at 0.5 gives 2.
  double Interpolate(double t){int index=Array.BinarySearch(ts,t);if(index>=0)return rs[index];index=~index;if(index==0)return rs[0];if(index==ts.Length)return rs[^1];double u=(t-ts[index-1])/(ts[index]-ts[index-1]);return rs[index-1]*(1-u)+rs[index]*u;}
  // Example: segments of length 3 and 1 cover 0–0.75 and 0.75–1; a station at 0.5 splits the first
  // segment into two pieces, giving three in all.
  var list=new List<(Vec3,Vec3,double,double,double)>();var boxes=new List<Bounds3>();for(int i=1;i<compact.Count;i++){double start=lengths[i-1]/total,end=lengths[i]/total;var crossings=new List<double>{start};crossings.AddRange(ts.Where(t=>t>start&&t<end));crossings.Add(end);for(int part=1;part<crossings.Count;part++){Vec3 startPoint=compact[i-1]+(compact[i]-compact[i-1])*((crossings[part-1]-start)/(end-start));Vec3 endPoint=compact[i-1]+(compact[i]-compact[i-1])*((crossings[part]-start)/(end-start));double length=(endPoint-startPoint).Length;double startRadius=Radius(crossings[part-1]),endRadius=Radius(crossings[part]);if(!double.IsFinite(length)||length<=0)throw new ArgumentException("Radius stations are below usable path precision.");list.Add((startPoint,(endPoint-startPoint)*(1/length),length,startRadius,endRadius));boxes.Add(new Bounds3(startPoint,startPoint).Expand(startRadius));boxes.Add(new Bounds3(endPoint,endPoint).Expand(endRadius));}}
  // The cap applies after splitting, so radius stations can push a short path over it.
  if(list.Count>512)throw new ArgumentException("Path and radius stations exceed 512 segments. Simplify the path/profile.");
  segments=list.ToArray();Bounds=boxes.Aggregate(Bounds3.Union);if(!Bounds.IsValid)throw new ArgumentException("Pipe bounds exceed numeric range.");}
 /// <summary>
 /// When the radius change is at least the piece length, one end sphere contains the other, so only
 /// the larger sphere is measured. Otherwise t is where |p−axis(s)|−r(s) is stationary, at along +
 /// slope·rc/√(1−slope²), clamped to the piece. Equal radii reduce this to a plain capsule.
 /// </summary>
 public double Evaluate(Vec3 point){double best=double.PositiveInfinity;foreach(var segment in segments){Vec3 offset=point-segment.A;double along=Vec3.Dot(offset,segment.Unit),radialRate=segment.EndRadius-segment.StartRadius;double distance;if(radialRate>=segment.Length)distance=(offset-segment.Unit*segment.Length).Length-segment.EndRadius;else if(-radialRate>=segment.Length)distance=offset.Length-segment.StartRadius;else{double rc=(offset-segment.Unit*along).Length;double slope=radialRate/segment.Length;double t=Math.Clamp((along+slope*rc/Math.Sqrt((1-slope)*(1+slope)))/segment.Length,0,1);Vec3 axis=offset-segment.Unit*(t*segment.Length);distance=axis.Length-(segment.StartRadius*(1-t)+segment.EndRadius*t);}best=Math.Min(best,distance);}return best;}
}
