// Transfer-function editor of the colour-map page. createTransfer(id, o) draws into element id
// the histogram (o.values), the curve through the points (o.initial, each {density, opacity,
// color: "RRGGBB"}, density and opacity in 0..1) and the iso line (o.iso). Drag a point to move
// it, double-click to add one, right-click to remove one, Shift-click to choose its colour: each
// edit calls o.changed(points), and so does a curve set from outside (setTransfer), so that the
// model takes it over. Dragging the iso line calls o.isoChanged(v), releasing it o.isoDone().
function createTransfer(id, o) {
  var host = document.getElementById(id);
  var canvas = document.createElement('canvas');
  canvas.className = 'tf-canvas';
  host.innerHTML = '';
  host.appendChild(canvas);
  var points = [], iso = +o.iso || 0, drag = null, R = 5;

  function copy(p) { return { density: +p.density, opacity: +p.opacity, color: p.color || 'FFFFFF' }; }
  function clamp(v) { return Math.max(0, Math.min(1, v)); }
  function px(d) { return d * canvas.width; }
  function py(a) { return (1 - a) * canvas.height; }
  function at(e) { var r = canvas.getBoundingClientRect(); return { x: clamp((e.clientX - r.left) / canvas.width), y: clamp(1 - (e.clientY - r.top) / canvas.height), cx: e.clientX - r.left, cy: e.clientY - r.top }; }
  function hit(m) {
    for (var i = 0; i < points.length; i++)
      if (Math.abs(px(points[i].density) - m.cx) <= R + 2 && Math.abs(py(points[i].opacity) - m.cy) <= R + 2) return i;
    return -1;
  }
  function send() { points.sort(function (a, b) { return a.density - b.density; }); draw(); o.changed(points); }

  function draw() {
    canvas.width = host.clientWidth || 300;
    canvas.height = host.clientHeight || 150;
    var g = canvas.getContext('2d'), w = canvas.width, h = canvas.height, v = o.values || [], max = 0, i;
    for (i = 0; i < v.length; i++) max = Math.max(max, v[i]);
    g.fillStyle = '#444';
    for (i = 0; i < v.length && max > 0; i++) g.fillRect(i * w / v.length, h - h * v[i] / max, Math.max(1, w / v.length), h * v[i] / max);
    g.strokeStyle = '#ee0';
    g.beginPath(); g.moveTo(px(iso), 0); g.lineTo(px(iso), h); g.stroke();
    g.strokeStyle = '#fff';
    g.beginPath();
    points.forEach(function (p, k) { if (k) g.lineTo(px(p.density), py(p.opacity)); else g.moveTo(px(p.density), py(p.opacity)); });
    g.stroke();
    points.forEach(function (p) { g.fillStyle = '#' + p.color; g.beginPath(); g.arc(px(p.density), py(p.opacity), R, 0, 2 * Math.PI); g.fill(); g.stroke(); });
  }

  canvas.onmousedown = function (e) {
    var m = at(e), i = hit(m);
    if (i >= 0 && e.shiftKey) spectrum(points[i].color, function (c) { points[i].color = c; send(); });
    else if (i >= 0 && e.button === 0) drag = i;
    else if (Math.abs(px(iso) - m.cx) <= 4) drag = 'iso';
  };
  canvas.onmousemove = function (e) {
    if (drag === null) return;
    var m = at(e);
    if (drag === 'iso') iso = m.x; else { points[drag].density = m.x; points[drag].opacity = m.y; }
    draw();
  };
  canvas.onmouseup = function () {
    if (drag === 'iso') { o.isoChanged(iso); o.isoDone(); } else if (drag !== null) send();
    drag = null;
  };
  canvas.ondblclick = function (e) { var m = at(e); points.push({ density: m.x, opacity: m.y, color: 'FFFFFF' }); send(); };
  canvas.oncontextmenu = function (e) {
    var i = hit(at(e));
    e.preventDefault();
    if (i >= 0 && points.length > 2) { points.splice(i, 1); send(); }
  };
  window.addEventListener('resize', draw);

  points = (o.initial || []).map(copy);
  draw();
  return { setTransfer: function (tf) { points = (tf || []).map(copy); send(); } };
}
