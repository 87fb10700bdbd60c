// The PhantomJS script that Program.startBrowsing runs: it reads the URL
// from tempurl.dat, opens the page and prints the page's content.
var fs = require('fs');
var page = require('webpage').create();

page.open(fs.read('tempurl.dat'), function (status) {
    console.log(page.content);
    phantom.exit();
});
