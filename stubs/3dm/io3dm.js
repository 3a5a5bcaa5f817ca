// Stand-in helper for Rhino's .3dm file reading and writing: the RhinoCommon stand-in (stubs/RhinoCommon)
// calls it for File3dm.Read, _Open, _Save and Export. Genuine .3dm files through the npm package rhino3dm.
// node io3dm.js read FILE   prints the layers and objects as lines (format below)
// node io3dm.js write FILE  reads those lines on standard input and writes FILE
// Lines: "L visible name", "O M|C layerIndex hidden name" then "V x y z" and "F a b c d" (mesh) or "P x y z" (curve, sampled).
const fs = require('fs');
const [, , verb, file] = process.argv;
require('rhino3dm')().then(rhino => {
  if (verb === 'read') {
    const doc = rhino.File3dm.fromByteArray(new Uint8Array(fs.readFileSync(file)));
    const out = [];
    for (let i = 0; i < doc.layers().count; i++) {
      const layer = doc.layers().get(i);
      out.push(`L ${layer.visible ? 1 : 0} ${layer.name}`);
    }
    for (let i = 0; i < doc.objects().count; i++) {
      const obj = doc.objects().get(i), geometry = obj.geometry(), attributes = obj.attributes();
      const head = `${attributes.layerIndex} ${attributes.mode === rhino.ObjectMode.Hidden ? 1 : 0} ${attributes.name || ''}`;
      if (geometry instanceof rhino.Mesh) {
        out.push(`O M ${head}`);
        const vertices = geometry.vertices(), faces = geometry.faces();
        for (let v = 0; v < vertices.count; v++) out.push('V ' + vertices.get(v).join(' '));
        for (let f = 0; f < faces.count; f++) out.push('F ' + faces.get(f).join(' '));
      } else if (geometry instanceof rhino.Curve) {
        out.push(`O C ${head}`);
        const [t0, t1] = geometry.domain, count = geometry instanceof rhino.PolylineCurve ? t1 - t0 : 400;
        for (let k = 0; k <= count; k++) out.push('P ' + geometry.pointAt(t0 + (t1 - t0) * k / count).join(' '));
      }
    }
    process.stdout.write(out.join('\n') + '\n');
  } else if (verb === 'write') {
    const doc = new rhino.File3dm();
    let current = null;
    const flush = () => {
      if (!current) return;
      const attributes = new rhino.ObjectAttributes();
      attributes.name = current.name;
      attributes.layerIndex = current.layerIndex;
      if (current.hidden) attributes.mode = rhino.ObjectMode.Hidden;
      let geometry;
      if (current.type === 'M') {
        geometry = new rhino.Mesh();
        current.vertices.forEach(v => geometry.vertices().add(v[0], v[1], v[2]));
        current.faces.forEach(f => f[2] === f[3] ? geometry.faces().addTriFace(f[0], f[1], f[2]) : geometry.faces().addQuadFace(f[0], f[1], f[2], f[3]));
        geometry.normals().computeNormals();
      } else {
        const polyline = new rhino.Polyline(0);
        current.vertices.forEach(v => polyline.add(v[0], v[1], v[2]));
        geometry = polyline.toPolylineCurve();
      }
      doc.objects().add(geometry, attributes);
    };
    for (const line of fs.readFileSync(0, 'utf8').split('\n')) {
      const [kind, ...rest] = line.split(' ');
      if (kind === 'L') {
        const layer = new rhino.Layer();
        layer.visible = rest[0] === '1';
        layer.name = rest.slice(1).join(' ');
        doc.layers().add(layer);
      } else if (kind === 'O') {
        flush();
        current = { type: rest[0], layerIndex: +rest[1], hidden: rest[2] === '1', name: rest.slice(3).join(' '), vertices: [], faces: [] };
      } else if (kind === 'V' || kind === 'P') current.vertices.push(rest.map(Number));
      else if (kind === 'F') current.faces.push(rest.map(Number));
    }
    flush();
    fs.writeFileSync(file, doc.toByteArray());
  }
});
