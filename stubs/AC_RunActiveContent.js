// Stand-in for the page maker's AC_RunActiveContent.js, which is not in the first commit.
// AC_FL_RunContent takes name, value pairs and writes the tag that embeds the movie named by
// "src" (".swf" is added) with the other pairs as its attributes.
function AC_FL_RunContent() {
  var attrs = "";
  for (var i = 0; i + 1 < arguments.length; i += 2) {
    var name = arguments[i], value = String(arguments[i + 1]);
    if (name == "src") value += ".swf";
    attrs += " " + name + '="' + value.replace(/"/g, "&quot;") + '"';
  }
  document.write('<embed type="application/x-shockwave-flash"' + attrs + '></embed>');
}
